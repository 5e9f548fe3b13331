/*
 * Guild (clan) layer for the game: a singleton component that builds and owns a set of online
 * service clients and wraps the clan calls of the RendezVous client with permission checks and
 * local caches. The Can* checks read only in-memory dictionaries of clan info, clan profiles,
 * content profiles and federated profiles, and the Request* methods fill them, so the Request*
 * calls must finish first or the checks return false or hit asserts. Most actions that change
 * membership or roles return the RendezVous Async and, once it succeeds, post a typed message to
 * the "guild_chatroom" bucket of the game session whose id sits in the clan's metadata. Init must
 * run before any other call; Awake does this, and OnDestroy releases the services and sets them to
 * null.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using SimpleJSON;
using Rendavio.Online.OMS;
using Rendavio.Online.UbiServices.Native;
using Rendavio.Online.UbiServices.Rest;
using Rendavio.Online.RendezVous;
using Random = System.Random;

namespace Rendavio.Online.Guild
{
	/// <summary>
	/// Serves as the single entry point for guild features and as the ILogger passed to the
	/// LogAssert checks below.
	/// </summary>
	public class GuildService : SingletonMonoBehaviour<GuildService>, IService, ILogger
	{
		private bool m_googleInitialized;
		public System.Action GuildInfoReceived;
		/// <summary>
		/// Default soft-currency price of a new guild, read by CanCreate through
		/// GuildCreationCostSoftCurrency; no code here changes it after construction.
		/// </summary>
		private int m_guildCreationCostSoftCurrency = 200;

		#region Protected or Private API

		/// <summary>
		/// The flag on the base class is set in the constructor, so it is already in place when
		/// base.Awake runs.
		/// </summary>
		public GuildService()
		{
			m_DontDestroyOnLoad = true;
		}

		/// <summary>
		/// base.Awake runs first and Init follows it, so every service property is non-null once
		/// the component has woken.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			Init();
		}

		/// <summary>
		/// Release calls into each service without null checks, so this depends on Init having run
		/// in Awake.
		/// </summary>
		public override void OnDestroy()
		{
			base.OnDestroy();
			Release();
		}

		/// <summary>
		/// Unity calls this every frame to drive the mobile services client; the null check covers
		/// frames after Release has cleared it.
		/// </summary>
		public void Update()
		{
            if (OnlineMobileServices != null)
                OnlineMobileServices.Update();
		}

		#endregion

		#region ILogger

		/// <summary>
		/// Fixed prefix required by ILogger.
		/// </summary>
		public string LogPrefix { get { return "[OnlineService]"; } }

		#endregion

		#region Public API

		public CountryService CountryService { get; private set; }
		public BannerService BannerService { get; private set; }
		public OnlineMobileService OnlineMobileServices { get; private set; }

		/// <summary>
		/// All six services are constructed before any Init call runs. Calling Init again replaces
		/// the current instances with new ones.
		/// </summary>
		public void Init()
		{
			CountryService = new CountryService();
			BannerService = new BannerService();
			OnlineMobileServices = new OnlineMobileService();
			NativeUbiServices = new NativeUbiService();
			RestUbiServices = new RestUbiService();
			RendezVous = new RendezVousService();

			CountryService.Init();
			BannerService.Init();
			OnlineMobileServices.Init();
			NativeUbiServices.Init();
			RestUbiServices.Init();
			RendezVous.Init();
		}

		/// <summary>
		/// After this every member that reaches a service throws NullReferenceException until Init
		/// runs again; Update is the one caller that checks for null.
		/// </summary>
		public void Release()
		{
			CountryService.Release();
			BannerService.Release();
			NativeUbiServices.Release();
			RestUbiServices.Release();
			OnlineMobileServices.Release();
			RendezVous.Release();

			CountryService = null;
			BannerService = null;
			NativeUbiServices = null;
			OnlineMobileServices = null;
			RestUbiServices = null;
			RendezVous = null;
		}

		/// <summary>
		/// Fire and forget: nothing is returned, so the result reaches the caller only through the
		/// connectionCB handed to the task.
		/// </summary>
		public void Connect(ConnectionCB connectionCB, ConnectionMode connectionMode)
		{
			var task = new ConnectionTask();
			task.GuildService = this;
			task.ConnectionCB = connectionCB;
			task.ConnectionMode = connectionMode;
			task.Run();
		}

        /// <summary>
        /// Renders a span as a coarse English phrase in the largest unit that fits, always
        /// truncating toward zero. Example: -90 minutes is negated to 1h30m and marked " ago"; 5400
        /// seconds and 90 minutes are both at least 60, and 1 hour is under 24, so the result is "1
        /// hour ago".
        /// </summary>
        public string ConvertTimeTimeSpanToString(System.TimeSpan res)
        {
            string postfix = string.Empty;
            // A negative span is a point in the past. It is made positive so the unit tests below
            // work on magnitudes, and the suffix records the sign.
            if (res.Ticks < 0)
            {
                res = res.Negate();
                postfix = " ago";
            }

            int numDays = (int)res.TotalDays;
            int icount;
            // Any span above 10950 whole days skips the unit breakdown.
            if (numDays > 10950)
            {
                return "long time" + postfix;
            }
            else
            {
                // The casts truncate, so 59.9 seconds gives "59 seconds" and 119 seconds becomes 1
                // minute in the next branch.
                long numSeconds = (long)res.TotalSeconds;
                if (numSeconds < 60)
                {
                    // Counts of 0 and 1 both take the singular word, so a zero span reads "0
                    // second".
                    return string.Format((numSeconds < 2) ? "{0} second" + postfix : "{0} seconds" + postfix, numSeconds);
                }
                else
                {
                    long numMinutes = (long)res.TotalMinutes;
                    if (numMinutes < 60)
                    {
                        return string.Format((numMinutes < 2) ? "{0} minute" + postfix : "{0} minutes" + postfix, numMinutes);
                    }
                    else
                    {
                        long numHours = (long)res.TotalHours;
                        if (numHours < 24)
                        {
                            return string.Format((numHours < 2) ? "{0} hour" + postfix : "{0} hours" + postfix, numHours);
                        }
                        else
                        {
                            // Reached only for at least 24 hours; numDays is whole days, so 47
                            // hours gives "1 day".
                            icount = numDays;
                            return string.Format((icount < 2) ? "{0} day" + postfix : "{0} days" + postfix, icount);
                        }
                    }
                }
            }
        }

        public int GuildCreationCostSoftCurrency
        {
            get { return m_guildCreationCostSoftCurrency; }
        }

        #region Applications

        /// <summary>
        /// Allowed only when the player has no link to the guild at all, meaning not a member, not
        /// banned, not invited and not already applying. The guild's info must also be cached and
        /// its applicationStatus must be exactly "Moderated". GetExtendedRole asserts when the
        /// player's clan profile is not cached.
        /// </summary>
        public bool CanApply(long guildId)
        {
            //Only if our current extended role is none
            var role = GetExtendedRole(guildId);
            if (role != string.Empty)
                return false;

            var guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return false;

            if (guildInfo["applicationStatus"].Value != "Moderated")
                return false;

            return true;
        }

        /// <summary>
        /// Unlike the accept, invite and kick actions, applying posts no chat message, because the
        /// player is not yet in the guild's session.
        /// </summary>
        public Async Apply(long guildId, string plea)
        {
            return RendezVous.Apply(RdvClanCategory, guildId, plea);
        }

        /// <summary>
        /// True only while the player's extended role toward this guild is "apply", meaning a
        /// pending application that is not overridden by a membership, ban or invitation.
        /// </summary>
        public bool CanCancelApplication(long guildId)
        {
            var role = GetExtendedRole(guildId);
            if (role != "apply")
                return false;

            return true;
        }

        public Async CancelApplication(long guildId)
        {
            return RendezVous.CancelApplication(RdvClanCategory, guildId);
        }

        /// <summary>
        /// Checks run in order: the target must not be the player, the player must be leader or
        /// elder, the target's clan profile must be cached, and the target must have a pending
        /// application to the player's own guild. A player without a guild gets an empty role and
        /// fails the officer test before the guild id is used.
        /// </summary>
        public bool CanAnswserApplication(string profileId)
        {
            var playerProfileId = GetPlayerProfileId();
            if (playerProfileId == profileId)
                return false;

            var playerRole = GetPlayerRole();
            if (!IsRoleOfficer(playerRole))
                return false;

            var playerGuildId = GetPlayerGuildId();

            var profile = GetClanProfile(profileId);
            if (profile == null)
                return false;

            var guildRole = GetExtendedRole(playerGuildId, profileId);
            if (guildRole == "apply")
                return true;

            return false;
        }

        /// <summary>
        /// The guild id is read before the request, so the chat message posted on success goes to
        /// the same guild's session even if the caches change in the meantime.
        /// </summary>
        public Async AcceptApplication(string profileId)
        {
            var guildId = GetPlayerGuildId();
            var async = RendezVous.AcceptApplication(RdvClanCategory, guildId, profileId);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("AcceptApplication", profileId), guildId);
            };

            return async;
        }

        /// <summary>
        /// Rejection posts no chat message.
        /// </summary>
        public Async RejectApplication(string profileId)
        {
            var guildId = GetPlayerGuildId();
            return RendezVous.RejectApplication(RdvClanCategory, guildId, profileId);
        }

        /// <summary>
        /// Needs the player to be an officer of this guild and the cached info to list at least one
        /// application. An uncached guild returns false before the role is tested.
        /// </summary>
        public bool CanListApplication(long guildId)
        {
            var playerProfileId = GetPlayerProfileId();
            var role = GetProfileRole(guildId, playerProfileId);

            var guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return false;            

            if (!IsRoleOfficer(role))
                return false;

            if (guildInfo["applications"].AsArray.Count <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Scans the player's cached clan profile for the application to this guild, matching
        /// clanId numerically. It returns the raw creationDate string, or empty when there is no
        /// such application.
        /// </summary>
        private string GetPlayerApplicationDate(long guildId)
        {
            var playerCache = GetPlayerRdvClanProfileCache();
            foreach (var application in playerCache["applications"].AsArray)
            {
                if (application["clanId"].AsInt == guildId)
                {
                    return application["creationDate"];
                }
            }

            return string.Empty;
        }

        #endregion

        #region Chat

        /// <summary>
        /// Resolves the session id from the cached clan metadata; for an uncached guild that id is
        /// empty.
        /// </summary>
        public AsyncValue<JSONNode> SendChatMessage(JSONClass msg, long guildId)
        {
            var game_session_id = GetGameSessionId(guildId);
            return SendChatMessage(msg, game_session_id);
        }

        /// <summary>
        /// Writes one JSON-serialized message into the "guild_chatroom" bucket of the given game
        /// session and returns the mobile services future for that write.
        /// </summary>
        public AsyncValue<JSONNode> SendChatMessage(JSONClass msg, string game_session_id)
        {
            var dict = new Dictionary<string, string>();
            dict["bucket"] = "guild_chatroom";
            dict["data"] = JsonHelper.ToJson(msg);
            dict["game_session_id"] = game_session_id;

            return OnlineMobileServices.SetGameSessionBucketData(dict);
        }

        /// <summary>
        /// Builds a chat record. The sender fields come from the player's ids, name and role. The
        /// Target* fields repeat the sender when targetId is null; otherwise they are looked up for
        /// the target in the local caches.
        /// </summary>
        public JSONClass NewChatMessage(string messageType, string targetId = null, string messageContent = null)
        {
            // Normalising null to empty means the Content key is present in every message.
            if (messageContent == null)
                messageContent = string.Empty;

            var profileId = GetPlayerProfileId();
            var federatedId = OnlineMobileServices.GetPlayerFederatedId();
            // The display name is read from the player's federated profile held by the mobile
            // services client.
            var playerName = OnlineMobileServices.Profile["public"]["Name"];
            var playerRole = GetPlayerRole();
            var msg = new JSONClass();
            if(messageContent != null)
                msg.Add("Content", new JSONData(messageContent));
            msg.Add("MessageType", new JSONData(messageType));
            msg.Add("FederatedId", new JSONData(federatedId));
            msg.Add("ProfileId", new JSONData(profileId));
            msg.Add("PlayerName", new JSONData((string)playerName));
            // Timestamp is the DateTime file-time count (100-nanosecond ticks since 1601), written
            // as a decimal string.
            msg.Add("Timestamp", new JSONData(System.Convert.ToString(System.DateTime.Now.ToFileTimeUtc())));
            msg.Add("PlayerRole", new JSONData(playerRole));
            if (targetId == null)
            {
                msg.Add("TargetProfileId", new JSONData(profileId));
                msg.Add("TargetFederatedId", new JSONData(federatedId));
                msg.Add("TargetPlayerName", new JSONData((string)playerName));
                msg.Add("TargetPlayerRole", new JSONData(playerRole));
            }
            else
            {
                msg.Add("TargetProfileId", new JSONData(targetId));
                // The target's federated id and federated profile must already be cached.
                // GetFederatedProfileByProfileId returns null otherwise, and indexing that null
                // throws.
                msg.Add("TargetFederatedId", new JSONData(GetFederatedId(targetId)));
                msg.Add("TargetPlayerName", new JSONData((string)GetFederatedProfileByProfileId(targetId)["public"]["Name"]));
                var targetRole = string.Empty;
                var guildId = GetPlayerGuildId();
                // The target's role is looked up only when the player belongs to a guild;
                // otherwise it stays empty.
                if (guildId != -1)
                {
                    targetRole = GetProfileRole(guildId, targetId);
                }
                msg.Add("TargetPlayerRole", new JSONData(targetRole));
            }

            return msg;
        }

        #endregion

        #region Invitations

        /// <summary>
        /// An officer may invite only a different player whose clan profile and federated profile
        /// are both cached and who has no link to the officer's guild, meaning not a member, not
        /// banned, not invited and not applying.
        /// </summary>
        public bool CanInvite(string profileId)
        {
            var playerProfileId = GetPlayerProfileId();
            if (playerProfileId == profileId)
                return false;

            var playerRole = GetPlayerRole();
            if (!IsRoleOfficer(playerRole))
                return false;

            var profile = GetClanProfile(profileId);
            if (profile == null)
                return false;

            var targetFederatedProfile = GetFederatedProfileByProfileId(profileId);
            if (targetFederatedProfile == null)
                return false;

            var guildId = GetPlayerGuildId();

            var role = GetExtendedRole(guildId, profileId);
            if (role == string.Empty)
                return true;
            return false;
        }

        /// <summary>
        /// The invitation text is sent to the server and also copied into the chat message as its
        /// Content.
        /// </summary>
        public Async Invite(string profileId, string message)
        {
            var guildId = GetPlayerGuildId();
            var async = RendezVous.Invite(RdvClanCategory, guildId, profileId, message);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("Invite", profileId, message), guildId);
            };

            return async;
        }

        /// <summary>
        /// Same rule as CanListApplication but for the cached invitations array: an officer of this
        /// guild and at least one entry.
        /// </summary>
        public bool CanListInvitation(long guildId)
        {
            var playerProfileId = GetPlayerProfileId();
            var role = GetProfileRole(guildId, playerProfileId);

            var guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return false;

            if (!IsRoleOfficer(role))
                return false;

            if (guildInfo["invitations"].AsArray.Count <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Allowed when an officer targets another cached profile whose extended role in the
        /// officer's guild is "invited".
        /// </summary>
        public bool CanCancelInvitation(string profileId)
        {
            var playerProfileId = GetPlayerProfileId();
            if (playerProfileId == profileId)
                return false;

            var playerRole = GetPlayerRole();
            if (!IsRoleOfficer(playerRole))
                return false;

            var profile = GetClanProfile(profileId);
            if (profile == null)
                return false;

            var guildId = GetPlayerGuildId();
            var guildRole = GetExtendedRole(guildId, profileId);

            if (guildRole == "invited")
                return true;

            return false;
        }

        /// <summary>
        /// The chat message carries the fixed content "not invited" and names the target profile.
        /// </summary>
        public Async CancelInvitation(string profileId)
        {
            var guildId = GetPlayerGuildId();
            var async = RendezVous.CancelInvitation(RdvClanCategory, guildId, profileId);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("CancelInvitation", profileId, "not invited"), guildId);
            };
            return async;
        }

        //Only from guild profile page
        public bool CanAnswerInvitation(long guildId)
        {
            var clanInfo = GetClanInfo(guildId);
            if (clanInfo == null)
                return false;

            var guildRole = GetExtendedRole(guildId);
            if (guildRole != "invited")
                return false;

            return true;
        }

        /// <summary>
        /// The message has no target, so its Target* fields name the joining player.
        /// </summary>
        public Async AcceptInvitation(long guildId)
        {
            Async async = RendezVous.AcceptInvitation(RdvClanCategory, guildId);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("AcceptInvitation"), guildId);
            };
            return async;
        }

        /// <summary>
        /// Declining posts no chat message.
        /// </summary>
        public Async RejectInvitation(long guildId)
        {
            return RendezVous.RejectInvitation(RdvClanCategory, guildId);
        }

        /// <summary>
        /// Matches clanId as a string against the decimal form of guildId (42 becomes "42") and
        /// returns the invitation's creationDate, or empty when none matches.
        /// </summary>
        private string GetPlayerInvitationDate(long guildId)
        {
            var playerClanCache = GetPlayerRdvClanProfileCache();
            var sguildId = System.Convert.ToString(guildId);
            foreach (var invitation in playerClanCache["invitations"].AsArray)
            {
                if (invitation["clanId"].Value == sguildId)
                {
                    return invitation["creationDate"].Value;
                }
            }
            return string.Empty;
        }

        #endregion

        #region Kick and Ban

        /// <summary>
        /// Kicking needs a different target with cached clan and federated profiles, a target who
        /// is a guild member, and a role for the player that strictly outranks the target's. So a
        /// leader can kick elders and members, an elder can kick only members, and an elder against
        /// another elder fails.
        /// </summary>
        public bool CanKickPlayer(string profileId)
        {
            var playerProfileId = GetPlayerProfileId();
            if (playerProfileId == profileId)
                return false;

            var playerRole = GetPlayerRole();
            if (!IsRoleOfficer(playerRole))
                return false;

            var profile = GetClanProfile(profileId);
            if (profile == null)
                return false;

            var targetFederatedProfile = GetFederatedProfileByProfileId(profileId);
            if (targetFederatedProfile == null)
                return false;

            var guildId = GetPlayerGuildId();

            var role = GetProfileRole(guildId, profileId);
            if (!IsRoleGuildMember(role) || !HasRoleMorePrivilege(playerRole, role))
                return false;

            return true;
        }

        /// <summary>
        /// The reason text goes to the server and into the chat message as its Content.
        /// </summary>
        public Async KickPlayer(string profileId, string raison)
        {
            var guildId = GetPlayerGuildId();
            var async = RendezVous.KickPlayer(RdvClanCategory, guildId, profileId, raison);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("KickPlayer", profileId, raison), guildId);
            };
            return async;
        }

        /// <summary>
        /// Banning follows exactly the same rules as kicking.
        /// </summary>
        public bool CanBanPlayer(string profileId)
        {
            return CanKickPlayer(profileId);
        }

        public Async BanPlayer(string profileId, string raison)
        {
            var guildId = GetPlayerGuildId();
            var async = RendezVous.BanPlayer(RdvClanCategory, guildId, profileId, raison);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("BanPlayer", profileId, raison), guildId);
            };
            return async;
        }

        /// <summary>
        /// Needs the player to be an officer of this guild and at least one entry in the cached
        /// bannedMembers array.
        /// </summary>
        public bool CanListBan(long guildId)
        {
            var playerProfileId = GetPlayerProfileId();
            var role = GetProfileRole(guildId, playerProfileId);

            var guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return false;

            if (!IsRoleOfficer(role))
                return false;

            if (guildInfo["bannedMembers"].AsArray.Count <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// On success an "UnbanPlayer" message naming the target is posted to the guild chat.
        /// </summary>
        public Async UnbanPlayer(string profileId)
        {
            var guildId = GetPlayerGuildId();
            var async = RendezVous.UnbanPlayer(RdvClanCategory, guildId, profileId);
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("UnbanPlayer", profileId), guildId);
            };
            return async;
        }

        /// <summary>
        /// Allowed when an officer targets another cached profile whose extended role in the
        /// officer's guild is "banned". Membership is tested first in GetExtendedRole, so a profile
        /// that is still listed as a member never counts as banned.
        /// </summary>
        public bool CanUnbanPlayer(string profileId)
        {
            var playerProfileId = GetPlayerProfileId();
            if (playerProfileId == profileId)
                return false;

            var playerRole = GetPlayerRole();
            if (!IsRoleOfficer(playerRole))
                return false;

            var profile = GetClanProfile(profileId);
            if (profile == null)
                return false;

            var guildId = GetPlayerGuildId();
            var guildRole = GetExtendedRole(guildId, profileId);
            if (guildRole == "banned")
                return true;

            return false;
        }

        /// <summary>
        /// Same lookup as the invitation date but over the player's cached "bans" array.
        /// </summary>
        public string GetPlayerBanDate(long guildId)
        {
            var playerCache = GetPlayerRdvClanProfileCache();
            var sguildId = System.Convert.ToString(guildId);
            foreach (var ban in playerCache["bans"].AsArray)
            {
                if (ban["clanId"].Value == sguildId)
                {
                    return ban["creationDate"].Value;
                }
            }

            return string.Empty;
        }

        #endregion

        #region Promote and demote

        /// <summary>
        /// Only the leader may hand over leadership, and only to another guild member whose clan
        /// and federated profiles are cached.
        /// </summary>
        public bool CanSetAsLeader(string profileId)
        {
            var playerProfileId = GetPlayerProfileId();
            if (playerProfileId == profileId)
                return false;

            var playerRole = GetPlayerRole();
            if (!IsRoleLeader(playerRole))
                return false;

            var profile = GetClanProfile(profileId);
            if (profile == null)
                return false;

            var targetFederatedProfile = GetFederatedProfileByProfileId(profileId);
            if (targetFederatedProfile == null)
                return false;

            var guildId = GetPlayerGuildId();

            var role = GetProfileRole(guildId, profileId);
            if (!IsRoleGuildMember(role))
                return false;

            return true;
        }

        /// <summary>
        /// The server is asked to set the target's role to "leader"; a "SetAsLeader" chat message
        /// follows on success.
        /// </summary>
        public Async SetAsLeader(string profileId)
        {
            var guildId = GetPlayerGuildId();
            var async = RendezVous.UpdateRole(RdvClanCategory, guildId, profileId, "leader");
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("SetAsLeader", profileId), guildId);
            };
            return async;
        }

        /// <summary>
        /// Only the leader may promote, and only a target whose current role is exactly "member",
        /// so elders and the leader are excluded.
        /// </summary>
        public bool CanPromote(string profileId)
        {
            var playerProfileId = GetPlayerProfileId();
            if (playerProfileId == profileId)
                return false;

            var playerRole = GetPlayerRole();
            if (!IsRoleLeader(playerRole))
                return false;

            var profile = GetClanProfile(profileId);
            if (profile == null)
                return false;

            var targetFederatedProfile = GetFederatedProfileByProfileId(profileId);
            if (targetFederatedProfile == null)
                return false;

            var guildId = GetPlayerGuildId();

            var role = GetProfileRole(guildId, profileId);
            if (role != "member")
                return false;

            return true;
        }

        /// <summary>
        /// Promotion sets the target's role to "elder".
        /// </summary>
        public Async Promote(string profileId)
        {
            var guildId = GetPlayerGuildId();
            var async = RendezVous.UpdateRole(RdvClanCategory, guildId, profileId, "elder");
            async.Then += () =>
            {
                SendChatMessage(NewChatMessage("Promote", profileId), guildId);
            };
            return async;
        }

        /// <summary>
        /// Mirrors CanPromote: leader only, and the target must currently be exactly "elder".
        /// </summary>
        public bool CanDemote(string profileId)
        {
            var playerProfileId = GetPlayerProfileId();
            if (playerProfileId == profileId)
                return false;

            var playerRole = GetPlayerRole();
            if (!IsRoleLeader(playerRole))
                return false;

            var profile = GetClanProfile(profileId);
            if (profile == null)
                return false;

            var targetFederatedProfile = GetFederatedProfileByProfileId(profileId);
            if (targetFederatedProfile == null)
                return false;

            var guildId = GetPlayerGuildId();

            var role = GetProfileRole(guildId, profileId);
            if (role != "elder")
                return false;

            return true;
        }

        /// <summary>
        /// Demotion sets the target's role back to "member".
        /// </summary>
        public Async Demote(string profileId)
        {
            var guildId = GetPlayerGuildId();
            var async = RendezVous.UpdateRole(RdvClanCategory, guildId, profileId, "member");
            async.Then += () =>
            {
                 SendChatMessage(NewChatMessage("Demote", profileId), guildId);
            };
            return async;
        }

        #endregion

        #region Search

        /// <summary>
        /// Filter bag for SearchGuild. GuildId is read only by the ranked search; Name, Tag,
        /// CountryCode, OpenSeats and ApplicationStatus are read only by the plain search; Limit,
        /// 50 by default, is read by all three.
        /// </summary>
        public class SearchOptions
        {
            public SearchOptions()
            {
                Limit = 50;
            }

            public int GuildId { get; set; }
            public string Name { get; set; }
            public string Tag { get; set; }
            public string CountryCode { get; set; }
            public List<object> OpenSeats { get; set; }
            public string ApplicationStatus { get; set; }
            public int Limit { get; set; }
        }

        /// <summary>
        /// Dispatches on the action string. Any other string returns null instead of a future, so
        /// callers must check the result.
        /// </summary>
        public AsyncValue<JSONNode> SearchGuild(string searchAction, SearchOptions searchOptions, int offset = 0)
        {
            if(searchAction == "SearchGuild")
                return RendezVous.SearchGuild(searchOptions.Name, searchOptions.Tag, searchOptions.CountryCode, null, null, searchOptions.OpenSeats, searchOptions.ApplicationStatus, null, null, offset, searchOptions.Limit);
            else if (searchAction == "SearchAvailableGuild")
            {
                var profileId = GetPlayerProfileId();
                var fprofile = GetFederatedProfileByProfileId(profileId);
                var content = GetContentProfile(profileId);
                // The player's content profile and federated profile must be cached, since their
                // score and Level are indexed directly. The content score, the fixed 10000000 and
                // the level are passed in that order.
                int score = 10000000;
                return RendezVous.SearchAvailableGuild(content["score"].AsInt, score, fprofile["public"]["Level"].AsInt, offset, searchOptions.Limit);
            }
            else if (searchAction == "SearchRankedGuild")
                return RendezVous.SearchRankedGuild(searchOptions.GuildId, offset, searchOptions.Limit);
            return null;
        }

        #endregion

        #region Dungeon and coop

        /// <summary>
        /// True only when the profile is the player's own.
        /// </summary>
        public bool CanDoDungeon(string profileId)
        {
            var playerProfileId = GetPlayerProfileId();
            if (playerProfileId != profileId)
                return false;
            return true;
        }

        public AsyncValue<JSONNode> FinishInstance(List<DungeonFinishedDelta> delta)
        {
            return RendezVous.FinishInstance(delta);
        }

        #endregion

        #region Season

        /// <summary>
        /// Shown only on the player's own profile and only while the player belongs to a guild.
        /// </summary>
        public bool CanDisplaySeason(string profileId)
        {
            var playerProfileId = GetPlayerProfileId();
            if (playerProfileId != profileId)
                return false;

            var guildId = GetPlayerGuildId();
            if (guildId == -1)
                return false;

            return true;
        }

        /// <summary>
        /// Defaults to the season named "current".
        /// </summary>
        public AsyncValue<JSONClass> GetSeasonInfo(long clanId, string seasonName = "current")
        {
            return RendezVous.GetSeason(clanId, seasonName);
        }

        /// <summary>
        /// Merges progress into a chapter. season_content[name] is itself a JSON string that is
        /// parsed into an array. Each objective gets the value of the first entry whose type and
        /// params both equal its own, or 0 when none matches, and the converted chapter is
        /// returned.
        /// </summary>
        public JSONClass FillChapterInfo(JSONNode seasonInfo, JSONNode chapterInfo)
        {
            var chapter = JsonHelper.FromJsonJSONNodeToJSONClass<JSONClass>(chapterInfo);
            var name = chapter["name"].Value;
            var season_content = JsonHelper.FromJson<JSONArray>(seasonInfo["season_info"]["season_content"][name].Value);

            foreach(var obj in chapter["objectives"].AsArray)
            {
                var value = 0;
                foreach(var obj2 in season_content)
                {
                    if(obj["type"].Value == obj2["type"].Value && obj["params"].Value == obj2["params"].Value)
                    {
                        value = obj2["value"].AsInt;
                        break;
                    }
                }

                obj["value"] = new JSONData(value);
            }

            return chapter;
        }

        #endregion

        #region Create and edit guild

        /// <summary>
        /// Compares the cached federated profile's private SoftCurrency with the price using &gt;=,
        /// so with the default 200 a balance of 200 passes and 199 fails. A missing profile returns
        /// false.
        /// </summary>
        public bool CanCreate()
        {
            var fprofile = GetPlayerFederatedProfile();
            if (fprofile == null)
                return false;

            return fprofile["private"]["SoftCurrency"].AsInt >= GuildCreationCostSoftCurrency;
        }

        /// <summary>
        /// Produces placeholder guild fields. Random.Next(999) yields 0 to 998, so names run from
        /// "Guild #0" to "Guild #998".
        /// </summary>
        public JSONClass NewGuildInfo(string playerName)
        {
            var generator = new Random();
            var guild = new JSONClass();
            guild.Add("Name", new JSONData("Guild #" + generator.Next(999)));
            guild.Add("Banner", new JSONData("guild_icon1"));
            guild.Add("Description", new JSONData("Description of the guild"));
            guild.Add("Type", new JSONData("Description of the guild"));
            guild.Add("LevelRequired", new JSONData(-1));
            guild.Add("CountryCode", new JSONData("FR"));
            guild.Add("Score", new JSONData(0));

            return guild;
        }

        /// <summary>
        /// The task starts at once and is itself the returned future, so callers observe its result
        /// directly.
        /// </summary>
        public AsyncValue<CreateResult> CreateGuild(string name, string banner, string description, string inviteType, int levelRequired, int mightyRequired, string location)
        {
            var task = new GuildCreationTask(this, name, banner, description, inviteType, levelRequired, mightyRequired, location);
            task.Run();
            return task;
        }

        /// <summary>
        /// Editing is allowed exactly when disbanding is, meaning the player is this guild's
        /// leader.
        /// </summary>
        public bool CanEdit(long guildId)
        {
            return CanDisband(guildId);
        }

        /// <summary>
        /// The four metadata keys go with the name, location and invite type to the player's
        /// current guild, with an empty string as the second text argument. Success and failure are
        /// both reported through a new EditResult future; on failure the error fields are read from
        /// the request's Value.
        /// </summary>
        public AsyncValue<EditResult> EditGuild(string name, string banner, string description, string inviteType, int levelRequired, int mightyRequired, string location)
        {
            var future = new AsyncValue<EditResult>();
            var metadata = new MetaDataCollection();
            metadata.Add("banner", banner);
            metadata.Add("description", description);
            metadata.Add("required_mighty", mightyRequired);
            metadata.Add("required_level", levelRequired);
            var req = RendezVous.UpdateClan(RdvClanCategory, GetPlayerGuildId(), name, string.Empty, location, inviteType, metadata);
            req.Then += () =>
            {               
                var result = new EditResult();
                result.Success = true;
                future.Value = result;
            };
            req.Except += () =>
            {
                future.FailedValue = new EditResult() { Success = false, ErrorCode = req.Value["error_code"].AsInt, ErrorMessage = req.Value["error_code"].Value };
            };
            return future;
        }

        #endregion

        #region Guild Entering/Leaving

        /// <summary>
        /// Instant entry requires no link to the guild, or only a pending invitation, plus cached
        /// info whose applicationStatus is "AutoAccepted".
        /// </summary>
        public bool CanEnter(long guildId)
        {
            var role = GetExtendedRole(guildId);
            if (role != string.Empty && role != "invited")
                return false;

            var guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return false;

            if (guildInfo["applicationStatus"].Value != "AutoAccepted")
                return false;

            return true;
        }

        /// <summary>
        /// The clan info is fetched again before the "Enter" chat message, so the cache reflects
        /// the new membership when the message resolves the session id. The returned Async
        /// completes on the apply request alone, before that refresh.
        /// </summary>
        public Async Enter(long guildId)
        {
            //Send an application without a plea, it will be accepted automatically
            var async = RendezVous.Apply(RdvClanCategory, guildId, string.Empty);
            async.Then += () =>
            {
                var req = RequestClanInfo(guildId);
                req.Then += () =>
                {
                    SendChatMessage(NewChatMessage("Enter"), guildId);
                };
            };
            return async;
        }

        /// <summary>
        /// Non-leader members may always leave. A leader may leave only while membersCount is 2 or
        /// fewer, so 2 returns true and 3 returns false. A profile that is not a member, or a guild
        /// that is not cached, returns false.
        /// </summary>
        public bool CanLeave(long guildId)
        {
            var playerProfileId = GetPlayerProfileId();
            var role = GetProfileRole(guildId, playerProfileId);
            var guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return false;
            if (!IsRoleGuildMember(role))
                return false;
            if (IsRoleLeader(role))
            {
                if (guildInfo["membersCount"].AsInt > 2)
                    return false;
                
                return true;
            }
            return true;
        }

        /// <summary>
        /// The "Leave" message is sent before anything else, while the session id can still be
        /// resolved from the cache and before Disband stops the session. The role comes from the
        /// player's own guild, and a leader's leave becomes a disband of guildId.
        /// </summary>
        public Async Leave(long guildId)
        {
            SendChatMessage(NewChatMessage("Leave"), guildId);
            var role = GetPlayerRole();
            if (!IsRoleLeader(role))
            {
                var playerProfileId = GetPlayerProfileId();
                return RendezVous.LeaveClan(RdvClanCategory, guildId, playerProfileId);
            }
            else
            {
                return Disband(guildId);
            }
        }

        /// <summary>
        /// True only for this guild's leader.
        /// </summary>
        public bool CanDisband(long guildId)
        {
            var playerProfileId = GetPlayerProfileId();
            var role = GetProfileRole(guildId, playerProfileId);
            if (IsRoleLeader(role))
                return true;
            return false;
        }

        /// <summary>
        /// The session id is read before the delete request so that, once deletion succeeds, the
        /// guild's game session can still be stopped by its id.
        /// </summary>
        public Async Disband(long guildId)
        {
            var sessionId = GetGameSessionId(guildId);
            var async = RendezVous.DeleteClan(RdvClanCategory, guildId);
            async.Then += () =>
            {
                var dict = new Dictionary<string, string>();
                dict["game_session_id"] = sessionId;
                OnlineMobileServices.StopGameSession(dict);
            };
            return async;
        }
        #endregion

        // Guild kept cache
        private Dictionary<string, OMS.FederatedProfile> m_federatedProfileCache = new Dictionary<string, OMS.FederatedProfile>();
        /// <summary>
        /// In-flight federated profile lookups keyed by federated id, used by
        /// ReloadFederatedProfile so that concurrent calls share one request.
        /// </summary>
        private Dictionary<string, SearchInProgress> m_searchInProgress = new Dictionary<string, SearchInProgress>();
        /// <summary>
        /// Clan info keyed by guild id, filled by RequestClanInfo and read by GetClanInfo.
        /// </summary>
        private Dictionary<long, ClanInfo> m_rdvClanCache = new Dictionary<long, ClanInfo>();
        /// <summary>
        /// Clan profiles, meaning each profile's memberships, bans, invitations and applications,
        /// keyed by profile id and filled by RequestClanProfile.
        /// </summary>
        private Dictionary<string, ClanProfile> m_rdvGuildProfiles = new Dictionary<string, ClanProfile>();
        /// <summary>
        /// Content profiles keyed by profile id, filled by RequestContentProfile,
        /// RequestContentProfiles and UpdateContentProfile. They supply the profile-to-federated-id
        /// mapping.
        /// </summary>
        private Dictionary<string, ContentProfile> m_rdvContentProfiles = new Dictionary<string, ContentProfile>();

        #region Federated Profiles

        /// <summary>
        /// Record of an outstanding lookup: when it started, as a file-time count, and the future
        /// that every caller receives.
        /// </summary>
        public class SearchInProgress
        {
            public long Timestamp;
            public Async Result;
        }

        public string GetPlayerFederatedId()
        {
            return OnlineMobileServices.GetPlayerFederatedId();
        }

        public Async RequestFederatedProfileByProfileId(string profileId)
        {
            var profileIds = new List<string>();
            profileIds.Add(profileId);
            return RequestFederatedProfileByProfileIds(profileIds);
        }

        /// <summary>
        /// Works in two stages. Content profiles are fetched first, because they map profile ids to
        /// federated ids; the federated profiles are then requested for those ids. The returned
        /// counter is told to wait on the second request only inside the first request's Then.
        /// </summary>
        public Async RequestFederatedProfileByProfileIds(List<string> profileIds)
        {
            var result = new AsyncCounter();
            RequestContentProfiles(profileIds).Then += () =>
            {
                var federatedIds = new List<string>();
                foreach(var profileId in profileIds)
                {
                    var federatedId = GetFederatedId(profileId);
                    OnlineServicesExtension.LogAssert(this, federatedId != string.Empty, "We should have meta data!!!");
                    federatedIds.Add(federatedId);
                }
                result.WaitOne(RequestFederatedProfiles(federatedIds));
            };
            return result;
        }

        /// <summary>
        /// Returns null when the profile id has no known federated id or when that federated
        /// profile is not cached.
        /// </summary>
        public OMS.FederatedProfile GetFederatedProfileByProfileId(string profileId)
        {
            var federated_id = GetFederatedId(profileId);
            if (federated_id == null)
                return null;
            OMS.FederatedProfile profile = null;
            m_federatedProfileCache.TryGetValue(federated_id, out profile);
            return profile;
        }

        /// <summary>
        /// Uses the dictionary indexer, so an id that is not cached throws KeyNotFoundException
        /// instead of returning null.
        /// </summary>
        public OMS.FederatedProfile GetFederatedProfile(string federated_id)
        {
            return m_federatedProfileCache[federated_id];
        }

        /// <summary>
        /// A new request is made only when this id has no entry or a null entry. Otherwise the
        /// future already stored is returned, so repeated calls while a lookup is running all share
        /// one network request.
        /// </summary>
        private Async ReloadFederatedProfile(string federated_id)
        {
            OnlineServicesExtension.LogAssert(this, federated_id != null, "Wrong input");
            if (!m_searchInProgress.ContainsKey(federated_id) || m_searchInProgress[federated_id] == null)
            {
                var future = new AsyncValue<OMS.FederatedProfile>();
                m_searchInProgress[federated_id] = new SearchInProgress { Timestamp = System.DateTime.Now.ToFileTimeUtc (), Result = future };
                var dic = new Dictionary<string, string>();
                dic["federated_id"] = federated_id;
                var requestResult = OnlineMobileServices.GetFederatedProfiles(dic);
                requestResult.Then += () =>
                {
                    // Only the first element of the returned array is kept as the profile.
                    future.Value = JsonHelper.FromJsonJSONNodeToJSONClass<OMS.FederatedProfile>(requestResult.Value[0]);
                };
                requestResult.Except += () =>
                {
                    future.FailedValue = requestResult.FailedValue;
                };
                future.Then += () =>
                {
                    m_federatedProfileCache[federated_id] = future.Value;
                    // Cleared only on success; nothing resets the slot on failure, so
                    // the failed future stays in the slot and later calls for this id keep
                    // returning it.
                    m_searchInProgress[federated_id] = null;
                };
                return future;
            }
            return m_searchInProgress[federated_id].Result;
        }
        #endregion

        #region Game Session
        /// <summary>
        /// Game sessions keyed by session id, read through GetGameSessionCache.
        /// </summary>
        private Dictionary<string, OMS.GameSession> GameSessionCache = new Dictionary<string, OMS.GameSession>();

        /// <summary>
        /// An empty id returns null; a non-empty id that is not present throws KeyNotFoundException
        /// from the indexer.
        /// </summary>
        private OMS.GameSession GetGameSessionCache(string game_session_id)
        {
            if (game_session_id == string.Empty)
                return null;
            return GameSessionCache[game_session_id];
        }

        public OMS.FederatedProfile GetPlayerFederatedProfile()
        {
            return OnlineMobileServices.Profile;
        }

        /// <summary>
        /// Returns empty when the guild is not cached; otherwise returns the game_session_id stored
        /// in the clan metadata, which the chat and disband code use to reach the guild's session.
        /// </summary>
        public string GetGameSessionId(long guildId)
        {
            OnlineServicesExtension.LogAssert(this, guildId != -1, "Invalid guildId");
            var guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return string.Empty;
            var game_session_id = guildInfo["metadata"]["game_session_id"].Value;
            return game_session_id;
        }

        private string GetPlayerGameSessionId()
        {
            var guildId = GetPlayerGuildId();
            if (guildId == -1)
                return string.Empty;
            return GetGameSessionId(guildId);
        }

        /// <summary>
        /// A guild id of -1, meaning no guild, yields null instead of an updater.
        /// </summary>
        public LongPollingBucketUpdater CreateLongPollingBucketUpdater(long guildId, string bucket, string bucketType)
        {
            if (guildId == -1)
                return null;
            return new LongPollingBucketUpdater(this) { GuildId = guildId, Bucket = bucket, BucketType = bucketType };
        }
        #endregion

        #region GameSessionBucketData

        /// <summary>
        /// value is the resume position: null asks from the start, otherwise it is sent as "cas"
        /// for "object" buckets and as "end" for every other bucket type. The request always
        /// carries longpoll "10".
        /// </summary>
        public AsyncValue<OMS.GameSessionBucketData[]> RequestLogBucketDataLongPoll(string game_session_id, string bucket, string bucketType, string value)
        {
            var dict = new Dictionary<string, string>();
            dict["bucket"] = bucket;
            dict["game_session_id"] = game_session_id;
            if (value != null)
            {
                if (bucketType == "object")
                {           
                    dict["cas"] = value;
                }
                else
                {
                    dict["end"] = value;
                }
            }
            dict["longpoll"] = "10";

            var future = OnlineMobileServices.GetGameSessionLogBucketData(dict);
            return future;

        }

        #endregion

        #region RendezVous

		/// <summary>
		/// Category sent with every clan call, and the value GetGuildId matches memberships
		/// against.
		/// </summary>
		public string RdvClanCategory { get { return "mighty_guild"; } }
		public string RdvUserProfileContentType { get { return "user_profile"; } }

		public RendezVousService RendezVous { get; private set; }

        /// <summary>
        /// Raw id from the REST client, which may be null; GetPlayerProfileId adds a fallback for
        /// that case.
        /// </summary>
        public string PlayerProfileId
        {
            get { return RestUbiServices.GetPlayerProfileId(); }
        }

		public string PlayerFederatedId
		{
			get { return OnlineMobileServices.GetPlayerFederatedId(); }
		}

		public RestUbiService RestUbiServices { get; private set; }
		public NativeUbiService NativeUbiServices { get; private set; }

        /// <summary>
        /// Joins the ids with commas, so ["a","b","c"] is sent as "a,b,c". For several ids each
        /// result is cached under its own federated_id field; for a single id the result is cached
        /// under the requested id.
        /// </summary>
        private AsyncValue<FederatedProfile[]> RequestFederatedProfiles(List<string> federatedIds)
        {
            string federated_ids = string.Empty;
            bool first = true;
            foreach (var fed in federatedIds)
            {
                if (first)
                {
                    federated_ids = fed;
                    first = false;
                }
                else
                {
                    federated_ids = federated_ids + "," + fed;
                }
            }
            var values = new Dictionary<string, string>();
            values["federated_id"] = federated_ids;
            var requestResult = OnlineMobileServices.GetFederatedProfiles(values);
            requestResult.Then += () =>
            {
                var fps = requestResult.Value;
                foreach (var fp in fps)
                {
                    if (federatedIds.Count > 1)
                        m_federatedProfileCache[(string)fp["federated_id"]] = fp;
                    else
                        m_federatedProfileCache[federatedIds[0]] = fp;
                }
            };
            return requestResult;
        }

        /// <summary>
        /// With no argument it uses the registered device's federated id. On success the first
        /// returned profile is cached and becomes the value, an empty array gives a null value, and
        /// a failed request gives a null FailedValue.
        /// </summary>
        public AsyncValue<FederatedProfile> RequestFederatedProfile(string federatedId = null)
        {
            var future = new AsyncValue<FederatedProfile>();
            string id = federatedId != null ? federatedId : OnlineMobileServices.RegisteredDevice.device.federated_id;
            var values = new Dictionary<string, string>();
            if (id != null)
                values["federated_id"] = id;
            var requestResult = OnlineMobileServices.GetFederatedProfiles(values);
            requestResult.Then += () =>
            {
                var fps = requestResult.Value;
                if (fps.Length > 0)
                {
                    // The return inside the loop keeps the first profile only.
                    foreach (var fp in fps)
                    {
                        m_federatedProfileCache[id] = fp;
                        future.Value = fp;
                        return;
                    }
                }
                else
                    future.Value = null;
            };
            requestResult.Except += () =>
            {
                future.FailedValue = null;
            };
            return future;
        }

        /// <summary>
        /// Changes the local cache only; nothing is sent to the server.
        /// </summary>
        public void UpdateContentProfile(string profileId, ContentProfile profile)
        {
            m_rdvContentProfiles[profileId] = profile;
        }

        public bool CanListMember(long guildId)
        {
            return true;
        }

        /// <summary>
        /// On success the result replaces any cached entry for this guild, which is what the Can*
        /// checks and GetGameSessionId read.
        /// </summary>
        public AsyncValue<ClanInfo> RequestClanInfo(long guildId)
        {
            var request = RendezVous.GetClan(RdvClanCategory, guildId);
            request.Then += () =>
            {
                var clanInfo = request.Value;
                m_rdvClanCache[guildId] = clanInfo;
            };
            return request;
        }

        /// <summary>
        /// Members are fetched with the "all" filter and are not cached.
        /// </summary>
        public AsyncValue<JSONClass> RequestClanMembers(long guildId, int offset = 0, int limit = 50)
        {
            return RendezVous.GetClanMembers(RdvClanCategory, guildId, "all", offset, limit);
        }

        /// <summary>
        /// Null when the guild has never been fetched.
        /// </summary>
        public ClanInfo GetClanInfo(long guildId)
        {
            ClanInfo profile = null;
            m_rdvClanCache.TryGetValue(guildId, out profile);
            return profile;
        }

        /// <summary>
        /// Scans the cached clan profile for the first membership in the guild category and parses
        /// its id with Convert.ToInt64. Returns -1 when the profile is not cached or has no such
        /// membership; -1 serves as the "no guild" value throughout.
        /// </summary>
        public long GetGuildId(string profileId)
        {
            var profile = GetClanProfile(profileId);
            if (profile == null)
                return -1;
            foreach (var membership in profile["memberships"].Children)
            {
                if (membership["clan"]["category"].Value == RdvClanCategory)
                {
                    return System.Convert.ToInt64(membership["clan"]["id"].Value);
                }
            }
            return -1;
        }

        public long GetPlayerGuildId()
        {
            var playerId = GetPlayerProfileId();
            return GetGuildId(playerId);
        }

        /// <summary>
        /// True whenever the player's cached clan profile holds a membership in the guild category.
        /// </summary>
        public bool IsPlayerGuildMember()
        {
            var playerGuildId = GetPlayerGuildId();
            if (playerGuildId == -1)
                return false;
            return true;
        }

        /// <summary>
        /// True only when guildId is a real id and equals the player's own guild.
        /// </summary>
        public bool IsPlayerGuildMember(long guildId)
        {
            var playerGuildId = GetPlayerGuildId();
            if (guildId == -1 || guildId != playerGuildId)
                return false;
            return true;
        }

        /// <summary>
        /// A null profile id means the player. Returns null when the profile is not cached.
        /// </summary>
        public ClanProfile GetClanProfile(string profileId)
        {
            if (profileId == null)
                profileId = GetPlayerProfileId();
            if (profileId == null)
                return null;
            ClanProfile clanProfile = null;
            m_rdvGuildProfiles.TryGetValue(profileId, out clanProfile);
            return clanProfile;
        }

        public string GetPlayerProfileId()
        {
            var profile = RestUbiServices.GetPlayerProfileId();
            if(profile == null)
                return "federated_id://" + GetFederatedId();
            return profile;
        }

        /// <summary>
        /// This function return the role of the profile in the guild, get a player role if profileId is null
        /// </summary>
        public string GetProfileRole(long guildId, string profileId)
        {
            // The role comes only from memberships whose clan id equals guildId, so bans,
            // invitations and applications give an empty string here.
            if (profileId == null)
                profileId = GetPlayerProfileId();
            ClanProfile profile = GetClanProfile(profileId);
            OnlineServicesExtension.LogAssert(this, profile != null, "Profile ! in cache!");

            foreach (var membership in profile["memberships"].Children)
            {
                if (membership["clan"]["id"].AsInt == guildId)
                {
                    return membership["role"];
                }
            }
            return System.String.Empty;
        }

        /// <summary>
        /// This method get a profileId which belong to this guild in parameters
        /// The isGuildMember should be called first
        /// </summary> 
        private string GetGuildRole(long guildId, string profileId)
        {
            // Reads the role from the cached clan info's leader and members entries, not from the
            // profile's memberships.
            var guildInfo = GetClanInfo(guildId);
            OnlineServicesExtension.LogAssert(this, guildInfo != null, "Guild ! in cache!");
            if (guildInfo["leader"]["profileId"] == (object)profileId)
            {
                return guildInfo["leader"]["profileId"];
            }
            foreach (var membership in guildInfo["members"].Children)
            {
                if (membership["profileId"] == (object)profileId)
                {
                    return membership["role"];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gives one relation per guild, tested in this priority: membership role, then "banned",
        /// "invited" and "apply". For example, a profile that is both invited and applying returns
        /// "invited". Empty means no link at all.
        /// </summary>
        public string GetExtendedRole(long guildId, string profileId = null)
        {
            if (profileId == null)
                profileId = GetPlayerProfileId();
            ClanProfile profile = GetClanProfile(profileId);
            OnlineServicesExtension.LogAssert(this, profile != null, "Profile ! in cache!");

            foreach (var membership in profile["memberships"].Children)
            {
                if (membership["clan"]["id"].AsInt == guildId)
                {
                    return membership["role"];
                }
 
            }
            foreach (var ban in profile["bans"].Children)
            {
                if (ban["clanId"].AsInt == guildId)
                {
                    return "banned";
                }

            }
            foreach (var invitation in profile["invitations"].Children)
            {
                if (invitation["clanId"].AsInt == guildId)
                {
                    return "invited";
                }
            }
            foreach (var application in profile["applications"].Children)
            {
                if (application["clanId"].AsInt == guildId)
                {
                    return "apply";
                }
            }
            return string.Empty;
        }

        private bool IsRoleLeader(string role)
        {
            return role == "leader";
        }

        /// <summary>
        /// Zero when the guild is not cached.
        /// </summary>
        private int GetMembershipsCount(long guildId)
        {
            var guildInfo = GetClanInfo(guildId);
            if (guildInfo == null)
                return 0;
            return guildInfo["membersCount"].AsInt;
        }

        /// <summary>
        /// Officers are the leader and elders; these two roles unlock invitations, applications,
        /// kicks and bans.
        /// </summary>
        private bool IsRoleOfficer(string role)
        {
            return role == "leader" || role == "elder";
        }

        private bool IsRoleGuildMember(string role)
        {
            return role == "leader" || role == "elder" || role == "member";
        }

        /// <summary>
        /// A strict ordering of leader over elder over everything else. An equal role, or a role1
        /// other than leader or elder, returns false.
        /// </summary>
        private bool HasRoleMorePrivilege(string role1, string role2)
        {
            if (role1 == "leader")
            {
                if (role2 == "leader")
                    return false;
                else
                    return true;
            }
            else if (role1 == "elder")
            {
                if (role2 == "elder" || role2 == "leader")
                    return false;
                else
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only the player's own profile is editable.
        /// </summary>
        public bool CanEditProfile(string profileId)
        {
            return profileId == GetPlayerProfileId();
        }

        /// <summary>
        /// Requires a cached clan profile with a membership in the guild category.
        /// </summary>
        public bool CanDisplayGuild(string profileId)
        {
            var profile = GetClanProfile(profileId);
            if (profile == null)
                return false;
            var guildId = GetGuildId(profileId);
            return guildId != -1;
        }

        /// <summary>
        /// Empty when the player has no guild; otherwise the role in that guild.
        /// </summary>
        public string GetPlayerRole()
        {
            var guildId = GetPlayerGuildId();
            if (guildId == -1)
                return string.Empty;
            return GetProfileRole(guildId, GetPlayerProfileId());
        }

        public ContentProfile GetContentProfile(string profileId = null)
        {
            string id = profileId != null ? profileId : GetPlayerProfileId();
            if (id == null || id.StartsWith("federated_id://"))
                return null;
            ContentProfile profile = null;
            m_rdvContentProfiles.TryGetValue(id, out profile);
            return profile;
        }

        public ContentProfile GetPlayerContentProfile()
        {
            return GetContentProfile();
        }

        /// <summary>
        /// The update is sent to the server only; the local content cache is left as it is.
        /// </summary>
        public Async SetPlayerContentProfile(MetaDataCollection metadata)
        {
            return RendezVous.UpdateContent(RdvUserProfileContentType, GetPlayerProfileId(), metadata, null, true);
        }

        public string GetFederatedId(string profileId = null)
        {
            if (profileId == null)
                return GetPlayerFederatedId();
            if (profileId.StartsWith("federated_id://"))
                return profileId.Remove(0, "federated_id://".Length);
            
            ContentProfile profile = null;
            var found = m_rdvContentProfiles.TryGetValue(profileId, out profile);
            if (!found)
                return null;
            if (profile != null)
                return profile["document"]["federated_id"];
            return null;
        }

        public ClanProfile GetPlayerRdvClanProfileCache()
        {
            var profileId = GetPlayerProfileId();
            return GetClanProfile(profileId);
        }

        /// <summary>
        /// On success the result is stored under the requested profile id.
        /// </summary>
        public AsyncValue<ContentProfile> RequestContentProfile(string profileId)
        {
            var request = RendezVous.GetContent<ContentProfile>(RdvUserProfileContentType, profileId);
            request.Then += () =>
            {
                var profile = request.Value;
                m_rdvContentProfiles[profileId] = profile;
            };
            return request;
        }

        /// <summary>
        /// Each returned content is cached under its own "_id" field, so profiles the server does
        /// not return leave no entry.
        /// </summary>
        public AsyncValue<JSONNode> RequestContentProfiles(List<string> profileIds)
        {
            var request = RendezVous.ListContent(RdvUserProfileContentType, profileIds);
            request.Then += () =>
            {
                var profiles = request.Value;
                foreach (var profile in profiles["contents"].Children)
                {
                    var id = profile["_id"].Value;
                    m_rdvContentProfiles[id] = JsonHelper.FromJsonJSONNodeToJSONClass<ContentProfile>(profile);
                }
            };
            return request;
        }

        /// <summary>
        /// Defaults to the raw PlayerProfileId, without the federated fallback, and caches the
        /// result under that id.
        /// </summary>
        public AsyncValue<ClanProfile> RequestClanProfile(string profileId = null)
        {
            if(profileId == null)
                profileId = PlayerProfileId;
            var request = RendezVous.GetPlayerClanProfile(RdvClanCategory, profileId);
            
            request.Then += () =>
            {
                var profile = request.Value;
                m_rdvGuildProfiles[profileId] = profile;
            };
            return request;
        }

		#endregion

		#region UbiServices

		#endregion

		#endregion
	}
}
