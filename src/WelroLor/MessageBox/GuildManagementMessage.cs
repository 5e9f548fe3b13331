/*
 * Base for guild mailbox messages whose data is a JSON node. Subclasses call WaitFor from Read to
 * load the guild and up to two profiles. They then use the stored ids for their actions and for
 * the ViewGuild, ViewTarget and ViewSource links.
 */
using Rendavio.Online;
using SimpleJSON;

namespace WelroLor.MessageBox
{
    public class GuildManagementMessage : BaseMessageBoxMessage
    {
        protected MightyGuild m_guild;
        protected MightyOnlineProfile m_targetProfile;
        protected MightyOnlineProfile m_sourceProfile;
        protected string m_targetProfileId;
        protected string m_sourceProfileId;
        /// <summary>
        /// -1 means no guild, and the value stays -1 until WaitFor runs.
        /// </summary>
        protected long m_guildId = -1;

        public JSONNode JSonMessage
        {
            get;
            set;
        }

        protected Async WaitFor(long guildId, string targetProfileId, string sourceProfileId)
        {
            m_guildId = guildId;
            m_targetProfileId = targetProfileId;
            m_sourceProfileId = sourceProfileId;
            // Each call replaces the objects from an earlier call. A guild id of -1 or a null
            // profile id leaves that slot null, and null is passed to WaitAll in place of a
            // request.
            m_guild = guildId != -1 ? new MightyGuild { GuildId = guildId } : null;
            m_targetProfile = targetProfileId != null ? new MightyOnlineProfile { ProfileId = targetProfileId } : null;
            m_sourceProfile = sourceProfileId != null ? new MightyOnlineProfile { ProfileId = sourceProfileId } : null;

            var resultAsync = new AsyncCounter();
            resultAsync.WaitAll(m_guild != null ? m_guild.Request() : null, m_targetProfile != null ? m_targetProfile.Request() : null, m_sourceProfile != null ? m_sourceProfile.Request() : null);            
            return resultAsync;
        }

        /// <summary>
        /// Empty defaults, so a plain GuildManagementMessage leaves its row's header and body as
        /// they are.
        /// </summary>
        override public void SetHeader()        
        {
        }       

        override public void Read()
        {
        }

        protected void ViewGuild()
        {
            var ols = WelroLor.OnlineMainProcess.Instance;
            ols.ListMember(m_guildId);
        }

        protected void ViewTarget()
        {
            var ols = WelroLor.OnlineMainProcess.Instance;
            ols.ViewProfile(this.m_targetProfileId);
        }

        protected void ViewSource()
        {
            var ols = WelroLor.OnlineMainProcess.Instance;
            ols.ViewProfile(this.m_sourceProfileId);
        }
    }
}
