/*
 * Mailbox entry for elders about an invitation sent from the guild. It loads the guild, the
 * invitee as target and the inviter as source, then offers cancelling the invitation plus links to
 * both profiles.
 */
using Rendavio.Online;

namespace WelroLor.MessageBox
{
    public class InvitationElderGuildManagementMessage : GuildManagementMessage
    {
        override public void SetHeader()
        {
            Owner.Title = "New invited player";
            Owner.Date = JSonMessage["creationDate"].Value.Substring(0, 10);
        }

        override public void Read()
        {
            var resultAsync = WaitFor(JSonMessage["clanId"].AsInt, JSonMessage["invitee"].Value, JSonMessage["inviter"].Value);
            resultAsync.MainThreadThen += () =>
            {
                Owner.Message = string.Format("<{0}> has been invited by <{1}>", m_targetProfile.Name, m_sourceProfile.Name);
                Owner.SetButtons("Cancel Invitation", CancelInvitation, null, null, null, null);
                Owner.SetLinkButtons("Inviter", ViewSource, "Invitee", ViewTarget, null, null);
            };
        }

        public void CancelInvitation()
        {
            // Cancels by the invitee's id, which WaitFor stored as m_targetProfileId.
            var resultAsync = OnlineMainProcess.GuildService.CancelInvitation(m_targetProfileId);
            resultAsync.MainThreadThen += Owner.Delete;
        }
    }
}
