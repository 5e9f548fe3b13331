/*
 * Mailbox entry for a player invited to a guild. It loads the guild and the inviter, then offers
 * accepting or refusing plus links to the inviter and the guild.
 */
using Rendavio.Online;
using Rendavio.Online.Guild;

namespace WelroLor.MessageBox
{
    public class InvitationPlayerGuildManagmentMessage : GuildManagementMessage
    {
        override public void SetHeader()
        {
            Owner.Title = "Pending invitation";
            Owner.Date = JSonMessage["creationDate"].Value.Substring(0, 10);
        }

        override public void Read()
        {
            // Only the guild and the inviter are requested; the target slot stays null, so the
            // text below uses only m_sourceProfile and m_guild.
            var resultAsync = WaitFor(JSonMessage["clanId"].AsInt, null, JSonMessage["inviter"].Value);
            resultAsync.MainThreadThen += () =>
            {
                Owner.Message = string.Format("<{0}> from Guild <{1}> has invited you", m_sourceProfile.Name, m_guild.Name);
                Owner.SetButtons("Accept Invitation", AcceptInvitation, "Refuse Invitation", RejectInvitation, null, null);
                Owner.SetLinkButtons("Inviter", ViewSource, "Guild", ViewGuild, null, null);
            };
        }

        public void AcceptInvitation()
        {
            // Accept and refuse both act on the guild id rather than a profile id, then remove the
            // row.
            var resultAsync = OnlineMainProcess.GuildService.AcceptInvitation(m_guildId);
            resultAsync.MainThreadThen += Owner.Delete;
        }

        public void RejectInvitation()
        {
            var resultAsync = OnlineMainProcess.GuildService.RejectInvitation(m_guildId);
            resultAsync.MainThreadThen += Owner.Delete;
        }
    }
}
