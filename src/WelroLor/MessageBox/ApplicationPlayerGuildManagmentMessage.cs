/*
 * Mailbox entry for the player's own pending guild application. It loads only the guild, shows the
 * plea, and offers cancelling plus a link to the guild.
 */
using Rendavio.Online;

namespace WelroLor.MessageBox
{
    public class ApplicationPlayerGuildManagmentMessage : GuildManagementMessage
    {
        override public void SetHeader()
        {
            Owner.Title = "Application pending";
            Owner.Date = JSonMessage["creationDate"].Value.Substring(0, 10);
        }

        override public void Read()
        {
            var resultAsync = WaitFor(JSonMessage["clanId"].AsInt, null, null);
            resultAsync.MainThreadThen += () =>
            {
                Owner.Message = string.Format("You have apply to <{0}>\n\nPlea: {1}", m_guild.Name, JSonMessage["plea"].Value);
                Owner.SetButtons("Cancel Application", CancelApplication, null, null, null, null);
                Owner.SetLinkButtons("Guild", ViewGuild, null, null, null, null);
            };
        }

        public void CancelApplication()
        {
            // m_guildId holds -1 until Read has called WaitFor; the Cancel button is only set up
            // inside Read's handler, after that call.
            var resultAsync = OnlineMainProcess.GuildService.CancelApplication(m_guildId);
            resultAsync.MainThreadThen += Owner.Delete;
        }
    }
}
