/*
 * Central singleton for the guild and online menus: it records which profile and guild the next
 * menu should show, then switches the guild menu's substate. Menu actions set TargetProfileId,
 * TargetGuildId or StateName first. The opened menu then reads TargetProfile or TargetGuild. These
 * return the player's own objects when the IDs match. Otherwise they reuse or recreate a cached
 * object and request its data while the application is playing. The player's profile and guild
 * objects are switched to auto-update whenever they are read, and the static service accessors
 * forward to the GuildService singleton.
 */
using UnityEngine;
using System;
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.OMS;
using Rendavio.Online.Guild;
using Rendavio.Online.RendezVous;

namespace WelroLor
{
    public sealed class OnlineMainProcess
    {
		#region Members

        /// <summary>
        /// Created once when the class is first used, and shared through Instance.
        /// </summary>
        private static readonly OnlineMainProcess m_instance = new OnlineMainProcess();
        public static OnlineMainProcess Instance { get { return m_instance; } }

        static public GuildService GuildService { get { return SingletonMonoBehaviour<GuildService>.Instance; } }
        static public OnlineMobileService OnlineMobileServices { get { return GuildService.OnlineMobileServices; } }
        static public RendezVousService RendezVous { get { return GuildService.RendezVous; } }

        public string StateName { get; set; }
        public string TargetProfileId { get; set; }
        public long TargetGuildId { get; set; }
        public bool IsFullyInitialized { get; set; }
        public bool IsOnline {get; set;}
        public bool IsUsingHouston {get; set;}
        public bool IsUsingUbiServices {get; set;}
        public bool IsUsingRendezVous {get; set;}

        private MightyOnlineProfile m_targetProfile;
        private MightyGuild m_targetGuild;
        private MightyGuild m_playerGuild;

        #endregion

        #region Func

		public OnlineMainProcess()
        {
            // -1 marks that no guild has been targeted yet, and null that no profile has.
            TargetGuildId = -1;
            TargetProfileId = null;
		}

        #endregion

        #region Member Interface

        /// <summary>
        /// A single player profile object lives for the process; ResetProfile resets it in place.
        /// </summary>
        private MightyOnlineProfile m_playerProfile = new MightyOnlineProfile();

        public MightyOnlineProfile PlayerProfile
        {
            get
            {
                // If someone read this, he should have it up to date.
                m_playerProfile.AutoUpdate = true;
                return m_playerProfile;
            }
        }

        public MightyOnlineProfile TargetProfile
        {
            get
            {
                string profileId = TargetProfileId;

                // When the target is the player, the shared player profile is returned instead of
                // building a second object for the same ID.
                if (PlayerProfile.ProfileId == TargetProfileId)
                {
                    // If someone read this, he should have it up to date.
                    PlayerProfile.AutoUpdate = true;
                    return PlayerProfile;
                }

                // The cached target survives repeated reads of the same ID and is replaced only
                // when the ID changes.
                if (m_targetProfile == null || m_targetProfile.ProfileId != profileId)
                {
                    m_targetProfile = new MightyOnlineProfile { ProfileId = profileId };
                }

                // Outside play mode no request is issued, and the cached object is returned as it
                // is.
                if ( Application.isPlaying )
                {
                    m_targetProfile.Request();
                }

                return m_targetProfile;
            }
        }

        public MightyGuild TargetGuild
        {
            get
            {
                long guildId = TargetGuildId;

                MightyGuild guild = PlayerGuild;

                // Targeting the player's own guild returns the shared, auto-updating guild object.
                if (guild.GuildId == guildId)
                {
                    return guild;
                }

                if (m_targetGuild == null || m_targetGuild.GuildId != guildId)
                {
                    m_targetGuild = new MightyGuild { GuildId = guildId };
                }

                if (Application.isPlaying)
                {
                    m_targetGuild.Request();
                }

                return m_targetGuild;
            }
        }

        public MightyGuild PlayerGuild
        {
            get
            {
                // Created lazily on first read, then reused.
                if (m_playerGuild == null)
                {
                    m_playerGuild = new MightyGuild();
                }

                // The guild ID is copied from the player profile on every read, so it follows the
                // profile's current guild.
                long playerGuildId = PlayerProfile.GuildId;
                m_playerGuild.GuildId = playerGuildId;

                // If someone read this, he should have it up to date.
                m_playerGuild.AutoUpdate = true;

                return m_playerGuild;
            }
        }

        #endregion

        #region MenuSystem Interface

        public void Logout()
        {
            TargetProfileId = null;
            PlayerGuild.AutoUpdate = false;


            LoginOption loginOption = new LoginOption();

            // An existing LoginOption save is loaded first so its other settings are kept. Only
            // the auto-login method is blanked before saving it back.
            if (SaveManager.Instance.IsSaveExisting<LoginOption>())
            {
                SaveManager.Instance.loadSavable(loginOption);
            }

            loginOption.OnlineOption.AutoLoginMethod = string.Empty;

            SaveManager.Instance.Save(loginOption, true);


            // After logout the main scene is reloaded.
            MainProcess.Instance.LoadScene(ScenesIndex.MainScene, null, null);
        }

        #endregion
        #region GuildPlayerMailboxMenu Interface

        public void ViewMailbox()
        {
            TargetProfileId = PlayerProfile.ProfileId;
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildPlayerMailboxMenu>();
        }

        #endregion

        #region GuildPlayerEditMenu/GuildPlayerDetailsMenu Interface

        public void EditProfile()
        {
            TargetProfileId = PlayerProfile.ProfileId;
			MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildPlayerEditMenu>();
        }

        public void ViewProfileDetails(string playerId)
        {
            TargetProfileId = playerId;
			MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildPlayerDetailsMenu>();
        }

        public void SendErrorMail()
        {
            GuildService guildService = SingletonMonoBehaviour<GuildService>.Instance;
            // The profile ID and federated ID go into the mail subject, and the mail is opened
            // through a mailto URL.
            string federatedId = guildService.GetPlayerFederatedId();
            string to = "support@studio.example";
            string subject = "Support for " + PlayerProfile.ProfileId + " " + federatedId;
            string body = "<Explain you probleme>";

            Application.OpenURL("mailto:"+to+"?subject="+subject+"&body="+body);
        }

        public void SaveProfile()
        {
            // The global player profile is flagged dirty and then handed to SaveManager.
            MightyGlobalData.Instance.PlayerProfile.IsDirty = true;
            SaveManager.Instance.Save(MightyGlobalData.Instance.PlayerProfile);
        }

        public void ResetProfile()
        {
            OnlineMainProcess.Instance.PlayerProfile.Reset();
        }

        #endregion

        #region GuildPlayerMainMenu

        public void SearchGuild()
        {
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildSearchMenu>();
        }

        public void JoinGuild()
        {
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildJoinMenu>();
        }

        public void ViewChat()
        {
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildChatMenu>();
        }

        public void Create()
        {
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildCreateMenu>();
        }

        public void ViewProfile(string profileId)
        {
			// A null ID means the player's own profile, fetched from the guild service.
			if (profileId == null)
			{
				GuildService guildService = SingletonMonoBehaviour<GuildService>.Instance;
				profileId = guildService.GetPlayerProfileId();
			}

            TargetProfileId = profileId;
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildPlayerMainMenu>();
        }

        #endregion

        #region GuildDetailsMenu Interface

        /// <summary>
        /// The four list actions open the same details menu and differ only in the StateName they
        /// set.
        /// </summary>
        public void ListMember(long guildId)
        {
            TargetGuildId = guildId;
            StateName = "Members";
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildDetailsMenu>();
        }

        public void ListBan(long guildId)
        {
            TargetGuildId = guildId;
            StateName = "Bans";
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildDetailsMenu>();
        }

        public void ListApplication(long guildId)
        {
            TargetGuildId = guildId;
            StateName = "Applications";
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildDetailsMenu>();
        }

        public void ListInvitation(long guildId)
        {
            TargetGuildId = guildId;
            StateName = "Invitations";
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildDetailsMenu>();
        }



        public void EditGuild(long guildId)
        {
            TargetGuildId = guildId;
            StateName = "Invitations";
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildSettingsMenu>();
        }

        /// <summary>
        /// The rank and season views only retarget the guild; StateName keeps whatever value it
        /// last had.
        /// </summary>
        public void RankGuild(long guildId)
        {
            TargetGuildId = guildId;
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildRankingMenu>();
        }

        public void ViewChapter(long guildId)
        {
            TargetGuildId = guildId;
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildSeasonMenu>();
        }

        #endregion

        #region GuildQuestDungeonMenu Interface

        public void DoDungeon()
        {
            // The dungeon menu is opened targeting the player's own profile.
            TargetProfileId = PlayerProfile.ProfileId;
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildQuestDungeonMenu>();
        }

        #endregion



        public void ViewEndless()
        {
            // Both views target the player's current guild, read through PlayerGuild, which also
            // refreshes its ID from the profile.
            TargetGuildId = PlayerGuild.GuildId;
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildEndlessMenu>();
        }

        public void ViewWarEffort()
        {
            TargetGuildId = PlayerGuild.GuildId;
            MightyMenuSystem.Instance.GuildMenu.ChangeSubstate<GuildWarEffortMenu>();
        }
    }
}
