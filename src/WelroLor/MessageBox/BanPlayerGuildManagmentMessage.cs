/*
 * Mailbox entry telling the player of a ban. It loads only the guild, shows the reason, and offers
 * no action, only a link to the guild.
 */
using Rendavio.Online;

namespace WelroLor.MessageBox
{
    public class BanPlayerGuildManagmentMessage : GuildManagementMessage
    {
        override public void SetHeader()
        {
            Owner.Title = "You've been banned";
            Owner.Date = this.JSonMessage["banDate"].Value.Substring(0, 10);
        }

        override public void Read()
        {
            var resultAsync = WaitFor(JSonMessage["clanId"].AsInt, null, null);
            resultAsync.MainThreadThen += () =>
            {
                Owner.Message = string.Format("You havee been banned by <{0}>. \nReason: <{1}>", m_guild.Name, JSonMessage["reason"].Value);
                // Passing all nulls hides every action button, leaving only the Guild link.
                Owner.SetButtons(null, null, null, null, null, null);
                Owner.SetLinkButtons("Guild", ViewGuild, null, null, null, null);
            };
        }

        public void UnbanPlayer()
        {
            var resultAsync = OnlineMainProcess.GuildService.UnbanPlayer(this.m_targetProfileId);
            resultAsync.MainThreadThen += Owner.Delete;
        }
    }
}
