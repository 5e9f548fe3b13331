/*
 * Mailbox entry backed by a HoustonMessageReader built from a JSON header. SetHeader copies the
 * title and date, and expands the row when the content was already read; through the row's
 * Expanded setter, that expansion triggers Read. Read asks the reader for the content and then
 * sets the body and buttons. Delete removes the message through the reader and then removes the
 * row.
 */
using SimpleJSON;
using Rendavio.Online;

namespace WelroLor.MessageBox
{
    public class HoustonMessage : BaseMessageBoxMessage
    {
        HoustonMessageReader m_houstonMessageReader;

        public JSONNode Header
        {
            get
            {
                return m_houstonMessageReader.Header;
            }
            set
            {
                // Setting Header replaces the reader, so any state held by the previous reader is
                // dropped.
                m_houstonMessageReader = new HoustonMessageReader { Header = value };
            }
        }

        public bool IsAutoRead
        {
            get
            {
                return true;
            }
        }

        public override void SetHeader()
        {
            Owner.Title = m_houstonMessageReader.Title;
            Owner.Date = m_houstonMessageReader.Date;
            Owner.Expanded = m_houstonMessageReader.IsContentRead;
        }

        void UpdateOwnerBody()
        {
        }

        public override void Read()
        {
            var reader = m_houstonMessageReader.Read();
            reader.MainThreadThen += () =>
            {
                // Without an Owner there is no row to fill, so the result is ignored.
                if (Owner == null)
                {
                    return;
                }

                var messageType = m_houstonMessageReader.MessageType;

                if (m_houstonMessageReader.IsDeleteOnRead)
                {
                    Owner.SetButtons(null, null, null, null, null, null);
                }
                else
                {
                    // season_type messages get Go to Season on the left and Delete in the middle;
                    // every other type gets only Delete, in the middle slot.
                    switch (messageType)
                    {
                        case "season_type":
                            Owner.SetButtons("Go to Season", GotoCurrentSeason, "Delete", Delete, null, null);
                            break;
                        default:
                            Owner.SetButtons(null, null, "Delete", Delete, null, null);
                            break;
                    }
                }
                Owner.Message = m_houstonMessageReader.Message;
            };
        }

        void Delete()
        {
            var reader = m_houstonMessageReader.Delete();
            reader.MainThreadThen += () =>
            {
                Owner.Delete();
            };
        }

        public void GotoCurrentSeason()
        {
            var ols = OnlineMainProcess.Instance;
            // Opens the chapter view for the player's own guild, not a guild taken from the
            // message.
            var guildId = ols.PlayerProfile.GuildId;
            ols.ViewChapter(guildId);
        }
    }
}
