/*
 * Mailbox entry for an elder about a player applying to the guild. It loads the guild and the
 * applicant, then offers accept and refuse plus a link to the applicant's profile.
 */
using Rendavio.Online;

namespace WelroLor.MessageBox
{
    public class ApplicationElderGuildManagementMessage : GuildManagementMessage
    {
        override public void SetHeader()
        {
            Owner.Title = "new player application";
            // Keeps the first ten characters of creationDate; a shorter value makes Substring
            // throw.
            Owner.Date = JSonMessage["creationDate"].Value.Substring(0, 10);
        }

        override public void Read()
        {
            var resultAsync = WaitFor(JSonMessage["clanId"].AsInt, JSonMessage["profileId"].Value, null);
            resultAsync.MainThreadThen += () =>
            {
                Owner.Message = string.Format("<{0}> has apply to your guild.\n\nPlea: {1}", m_targetProfile.Name, JSonMessage["plea"].Value);
                Owner.SetButtons("Accept Application", AcceptApplication, "Refuse Application", RejectApplication, null, null);
                Owner.SetLinkButtons("Profile", ViewTarget, null, null, null, null);
            };
        }

        public void AcceptApplication()
        {
            // Uses the applicant id stored by WaitFor during Read, and removes the row through the
            // MainThreadThen handler of the request.
            var resultAsync = OnlineMainProcess.GuildService.AcceptApplication(this.m_targetProfileId);
            resultAsync.MainThreadThen += Owner.Delete;
        }

        public void RejectApplication()
        {
            var resultAsync = OnlineMainProcess.GuildService.RejectApplication(this.m_targetProfileId);
            resultAsync.MainThreadThen += Owner.Delete;
        }
    }
}
