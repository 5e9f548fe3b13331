/*
 * Mailbox entry for elders about a banned player. It loads the guild and the banned profile, shows
 * the reason, and offers unbanning plus a profile link.
 */
using Rendavio.Online;

namespace WelroLor.MessageBox
{
    public class BanElderGuildManagementMessage : GuildManagementMessage
    {
        override public void SetHeader()
        {
            Owner.Title = "new player ban";
            // Dated from banDate rather than creationDate, keeping its first ten characters.
            Owner.Date = this.JSonMessage["banDate"].Value.Substring(0, 10);
        }

        override public void Read()
        {
            var resultAsync = WaitFor(JSonMessage["clanId"].AsInt, JSonMessage["profileId"].Value, null);
            resultAsync.MainThreadThen += () =>
            {
                Owner.Message = string.Format("<{0}> has been banned. \nReason: <{1}>", this.m_targetProfile.Name, JSonMessage["reason"].Value);
                Owner.SetButtons("Unban Player", UnbanPlayer, null, null, null, null);
                Owner.SetLinkButtons("Profile", ViewTarget, null, null, null, null);
            };
        }

        public void UnbanPlayer()
        {
            // Unbans by the profile id that WaitFor stored, then removes the row.
            var resultAsync = OnlineMainProcess.GuildService.UnbanPlayer(this.m_targetProfileId);
            resultAsync.MainThreadThen += Owner.Delete;
        }
    }
}
