/*
 * Wraps one guild's server data (a JSON clan record, four profile collections and a season record)
 * behind typed getters. Editable fields read a local override table first, then the clan record,
 * then a fixed default. Setters only write that table until Commit or Create sends every field to
 * the guild service. Request runs a polling loop on the returned Async: its Updated handler calls
 * Request_, which fetches clan info, members and season info together and raises Changed only when
 * a serialized payload differs. Setting GuildId starts that loop, while setting ClanInfo only
 * records the id.
 */
using UnityEngine;
using SimpleJSON;
using System;
using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;
using Rendavio.Online.RendezVous;

namespace WelroLor
{
    public class MightyGuild
    {
        public SeasonInfo SeasonInfo;

        /// <summary>
        /// Assigning a record only copies its "id" into m_guildId; unlike GuildId, it neither
        /// fetches nor starts Request.
        /// </summary>
        public ClanInfo ClanInfo {
            get { return m_clanInfo; }
            set {
                m_clanInfo = value;
                m_guildId = m_clanInfo["id"].AsInt;
            }
        }

        /// <summary>
        /// Any id other than -1 loads the service's clan record for it and starts Request; -1
        /// clears the record and the member list, so every getter falls back to its default.
        /// </summary>
        public long GuildId {
            get { return m_guildId; }
            set {
                m_guildId = value;
                if (m_guildId != -1) {
                    GuildService service = OnlineMainProcess.GuildService;
                    m_clanInfo = service.GetClanInfo(m_guildId);
                    Request();
                } else {
                    m_clanInfo = null;
                    Members.Collection = null;
                }
            }
        }

        /// <summary>
        /// This and the other editable properties resolve in the same order: a value set locally
        /// since the last successful Commit, then the clan record, then a default (empty string
        /// here). An override wins even after Request replaces the clan record.
        /// </summary>
        public string Name {
            get {
                object value = null;
                if (m_override.TryGetValue("name", out value))
                    return (string)value;
                if (m_clanInfo == null)
                    return string.Empty;
                return m_clanInfo["name"].Value;
            }
            set { m_override["name"] = value; }
        }

        public string Banner {
            get {
                object value = null;
                if (m_override.TryGetValue("banner", out value))
                    return (string)value;
                if (m_clanInfo == null)
                    return string.Empty;
                return m_clanInfo["metadata"]["banner"].Value;
            }
            set { m_override["banner"] = value; }
        }

        /// <summary>
        /// A Texture tests false when null or destroyed, so an unknown banner id falls back to the
        /// "guild_icon001" image.
        /// </summary>
        public Texture BannerImage {
            get {
                GuildService service = OnlineMainProcess.GuildService;
                Texture texture = service.BannerService.GetImage(Banner);
                return texture ? texture : service.BannerService.GetImage("guild_icon001");
            }
        }

        public string Description {
            get {
                object value = null;
                if (m_override.TryGetValue("description", out value))
                    return (string)value;
                if (this.m_clanInfo == null)
                return string.Empty;
                return m_clanInfo["metadata"]["description"].Value;
            }
            set { m_override["description"] = value; }
        }

        public string ApplicationStatus {
            get {
                object value = null;
                if (m_override.TryGetValue("applicationStatus", out value))
                    return (string)value;
                if (m_clanInfo == null)
                    return string.Empty;
                return m_clanInfo["applicationStatus"].Value;
            }
            set { m_override["applicationStatus"] = value; }
        }

        /// <summary>
        /// The override holds the boxed int written by the setter, so the unboxing cast matches;
        /// with no record this returns -1, as RequiredLevel does.
        /// </summary>
        public int RequiredMighty {
            get {
                object value = null;
                if (m_override.TryGetValue("required_mighty", out value))
                    return (int)value;
                if (m_clanInfo == null)
                    return -1;
                return m_clanInfo["metadata"]["required_mighty"].AsInt;
            }
            set { m_override["required_mighty"] = value; }
        }

        public int RequiredLevel {
            get {
                object value = null;
                if (m_override.TryGetValue("required_level", out value))
                    return (int)value;
                if (m_clanInfo == null)
                    return -1;
                return m_clanInfo["metadata"]["required_level"].AsInt;
            }
            set { m_override["required_level"] = value; }
        }

        public string Country {
            get {
                GuildService service = OnlineMainProcess.GuildService;
                return service.CountryService.GetCountry(CountryCode);
            }
        }

        /// <summary>
        /// Example: with CountryCode "FR" and Country returning C, the result is "C (FR)"; an empty
        /// code gives an empty string rather than " ()".
        /// </summary>
        public string CountryFull {
            get { return CountryCode != string.Empty ? Country + " (" + CountryCode + ")" : string.Empty; }
        }

        public string CountryCode {
            get {
                object value = null;
                if (m_override.TryGetValue("countryCode", out value))
                    return (string)value;
                // With no clan record the code is "FR", so CountryFull is non-empty even before
                // data arrives.
                if (m_clanInfo == null)
                    return "FR";
                return m_clanInfo["countryCode"].Value;
            }
            set { m_override["countryCode"] = value; }
        }

        public string CreationDate {
            get {
                if (m_clanInfo == null)
                    return string.Empty;
                return m_clanInfo["creationDate"].Value;
            }
        }

        /// <summary>
        /// Defaults to 50 before the clan record arrives; the counts below default to 0.
        /// </summary>
        public int MaxMembersCount {
            get {
                if (m_clanInfo == null)
                    return 50;
                return m_clanInfo["maxMembersCount"].AsInt;
            }
        }

        public int MembersCount {
            get {
                if (m_clanInfo == null)
                    return 0;
                return m_clanInfo["membersCount"].AsInt;
            }
        }

        public int BansCount {
            get {
                if (m_clanInfo == null)
                    return 0;
                return m_clanInfo["bannedMembersCount"].AsInt;
            }
        }

        public int InvitationsCount {
            get {
                if (m_clanInfo == null)
                    return 0;
                return m_clanInfo["invitationsCount"].AsInt;
            }
        }

        public int ApplicationsCount {
            get {
                if (m_clanInfo == null)
                    return 0;
                return m_clanInfo["applicationsCount"].AsInt;
            }
        }

        public int GuildPoints {
            get {
                if (m_clanInfo == null)
                    return 0;
                return m_clanInfo["metadata"]["guild_points"].AsInt;
            }
        }

        /// <summary>
        /// Takes the first non-zero of three sources: the record's top-level "guild_rank", the
        /// season's GuildRank, then "metadata"/"guild_rank". Example: top-level 0 and season rank
        /// 12 gives 12 without reading metadata; all three zero gives 0.
        /// </summary>
        public int GuildRank {
            get {
                if (m_clanInfo == null)
                    return 0;
                int guildRank = m_clanInfo["guild_rank"].AsInt;
                if (guildRank != 0)
                    return guildRank;
                guildRank = SeasonInfo != null ? SeasonInfo.GuildRank : 0;
                if (guildRank != 0)
                    return guildRank;
                guildRank = m_clanInfo["metadata"]["guild_rank"].AsInt;
                if (guildRank != 0)
                    return guildRank;
                return 0;
            }
        }

        /// <summary>
        /// Turning this on while the application is playing starts Request; while on, the polling
        /// loop stays alive after each fetch instead of completing.
        /// </summary>
        public bool AutoUpdate {
            get { return m_autoUpdate; }
            set {
                m_autoUpdate = value;
                if (value && Application.isPlaying)
                    Request();
            }
        }

        public Action Changed;
        public MightyProfileCollection Members;
        public MightyProfileCollection Invitations;
        public MightyProfileCollection Bans;
        public MightyProfileCollection Applications;

        private long m_guildId;
        private ClanInfo m_clanInfo;
        private bool m_autoUpdate;
        /// <summary>
        /// The Async shared by every Request caller while a polling loop is live; null when no loop
        /// runs.
        /// </summary>
        private Async m_requestInProgress;
        /// <summary>
        /// Pending local edits keyed by their JSON field names; emptied only when Commit's edit
        /// request succeeds.
        /// </summary>
        private MetaDataCollection m_override = new MetaDataCollection();

        /// <summary>
        /// Time the last fetch was issued; Ticks 0 means no fetch has happened yet.
        /// </summary>
        private DateTime m_lastRequest = new DateTime();
        /// <summary>
        /// Minimum seconds between fetches: reset to 1 by each Request call and raised to 10 once a
        /// fetch finishes while the loop is kept alive.
        /// </summary>
        private double m_requestMinDuration = 1;
        private const double m_requestAutoUpdateDuration = 10;

        /// <summary>
        /// Each collection is bound to this guild with its own key string; in this class only
        /// Members is filled, by Request_.
        /// </summary>
        public MightyGuild()
        {
            Members = new MightyProfileCollection(this, "members");
            Invitations = new MightyProfileCollection(this, "invitations");
            Bans = new MightyProfileCollection(this, "bannedMembers");
            Applications = new MightyProfileCollection(this, "applications");
            SeasonInfo = new SeasonInfo();
        }

        /// <summary>
        /// True when any handler is subscribed to Changed; a subscriber keeps the polling loop
        /// alive just as AutoUpdate does.
        /// </summary>
        private bool IsObserved {
            get { return Changed != null && Changed.GetInvocationList().Length > 0; }
        }

        /// <summary>
        /// Calling again while a loop is live resets the interval to 1 second and returns the same
        /// Async, so the next Updated tick more than a second after the last fetch polls again.
        /// </summary>
        public Async Request()
        {
            m_requestMinDuration = 1;
            if (m_requestInProgress != null) {
                return m_requestInProgress;
            }
            m_requestInProgress = new Async();
            // The fetching happens in this handler: each Updated tick checks the throttle, so at
            // most one fetch starts per interval. Example: with AutoUpdate on, a fetch at 0 s sets
            // the interval to 10, so ticks up to 10 s later do nothing.
            m_requestInProgress.Updated += delegate {
                var now = DateTime.Now;
                // The timestamp is taken when the fetch starts, so the interval counts from issue,
                // not completion.
                if (m_lastRequest.Ticks == 0 || (now - m_lastRequest).TotalSeconds > m_requestMinDuration) {
                    m_lastRequest = now;
                    // With neither AutoUpdate nor a Changed subscriber the loop ends: Then is
                    // emitted on the shared Async, which is cleared so the next Request starts
                    // afresh. Otherwise it stays live and polling slows to the 10-second interval.
                    Action then = delegate {
                        if (!AutoUpdate && !IsObserved) {
                            if (m_requestInProgress != null) {
                                m_requestInProgress.EmitThen();
                            }
                            m_requestInProgress = null;
                        } else {
                            m_requestMinDuration = m_requestAutoUpdateDuration;
                        }
                    };
                    if (m_guildId != -1) {
                        Async request = Request_();
                        request.Then += then;
                        // On failure the error is copied to the shared Async and the loop is
                        // dropped without emitting Then; a later Request call starts a new loop.
                        request.Except += delegate {
                            if (m_requestInProgress != null) {
                                m_requestInProgress.FailedValue = request.FailedValue;
                            }
                            m_requestInProgress = null;
                        };
                    } else {
                        // With no guild there is nothing to fetch, so the completion step runs at
                        // once.
                        then();
                    }
                }
            };
            return m_requestInProgress;
        }

        /// <summary>
        /// Issues the three fetches directly, without the throttle in Request, and waits on them
        /// together through an AsyncCounter.
        /// </summary>
        public Async Request_()
        {
            // With no guild, Changed is raised unconditionally and an Async that has already
            // emitted Then is returned.
            if (m_guildId == -1) {
                Async guildLess = new Async();
                if (Changed != null) {
                    Changed();
                }
                guildLess.EmitThen();
                return guildLess;
            }

            bool reqMembers = true;
            bool reqInfo = true;
            bool reqSeasonInfo = true;
            // Shared by the three completion handlers below; any of them sets it when its new data
            // serializes differently, so Changed fires at most once per batch.
            bool dataUpdated = false;

            // Before the online layer is fully initialized nothing is fetched, and a fresh
            // AsyncCounter with nothing to wait on is returned.
            if (!OnlineMainProcess.Instance.IsFullyInitialized) {
                return new AsyncCounter();
            }

            Async clanInfoAsync = null;
            Async clanMembersAsync = null;
            Async seasonInfoAsync = null;
            GuildService service = OnlineMainProcess.GuildService;
            if (reqInfo) {
                var request = service.RequestClanInfo(m_guildId);
                request.Then += delegate {
                    // Change detection compares serialized JSON text, so an identical payload does
                    // not count as an update.
                    if (m_clanInfo == null || request.Value.ToString() != m_clanInfo.ToString())  {
                        dataUpdated = true;
                    }
                    m_clanInfo = request.Value;
                };
                // A failed info fetch drops the clan record, so the getters revert to their
                // defaults.
                request.Except += delegate {
                    m_clanInfo = null;
                };
                clanInfoAsync = request;
            }
            if (reqMembers) {
                var request = service.RequestClanMembers(m_guildId, 0, 50);
                request.Then += delegate {
                    if (Members.Collection == null || Members.Collection.ToString() != request.Value.ToString())  {
                        dataUpdated = true;
                    }
                    Members.Collection = request.Value;
                };
                clanMembersAsync = request;
            }
            if (reqSeasonInfo) {
                var request = service.GetSeasonInfo(m_guildId, "current");
                request.Then += delegate {
                    // The previous text is captured before the JSon setter reparses, since the
                    // setter replaces the stored object.
                    var prevSeasonInfo = SeasonInfo.JSon != null ? SeasonInfo.JSon.ToString() : null;
                    SeasonInfo.JSon = request.Value;
                    if (SeasonInfo.JSon.ToString() != prevSeasonInfo) {
                        dataUpdated = true;
                    }
                };
                seasonInfoAsync = request;
            }
            AsyncCounter all = new AsyncCounter();
            all.WaitAll(clanInfoAsync, clanMembersAsync, seasonInfoAsync);
            // Runs after the counter's waits; Changed fires only if at least one payload differed.
            all.Then += delegate {
                if (dataUpdated && Changed != null) {
                    Changed();
                }
            };
            return all;
        }

        /// <summary>
        /// Sends all seven editable fields, mixing overrides with current record values, so
        /// unchanged fields are resent as they are. Returns null when nothing was overridden, so
        /// callers must check before attaching handlers.
        /// </summary>
        public AsyncValue<EditResult> Commit()
        {
            if (m_override.Count > 0) {
                GuildService service = OnlineMainProcess.GuildService;
                AsyncValue<EditResult> request = service.EditGuild(
                    Name, Banner, Description, ApplicationStatus, RequiredLevel, RequiredMighty, CountryCode);
                // Overrides are cleared only on success; after a failure they remain and the next
                // Commit resends them.
                request.Then += delegate {
                    m_override.Clear();
                };
                return request;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Sends the same seven fields as Commit, taken from overrides or the getters' defaults;
        /// returns null when the service's CanCreate check fails. Overrides are not cleared here.
        /// </summary>
        public AsyncValue<CreateResult> Create()
        {
            GuildService service = OnlineMainProcess.GuildService;
            if (service.CanCreate()) {
                AsyncValue<CreateResult> request = service.CreateGuild(
                    Name, Banner, Description, ApplicationStatus, RequiredLevel, RequiredMighty, CountryCode);
                return request;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Built on the guild id current at call time; a later GuildId change does not affect an
        /// updater already returned.
        /// </summary>
        public LongPollingBucketUpdater CreateChatroomUpdater()
        {
            GuildService service = OnlineMainProcess.GuildService;
            return service.CreateLongPollingBucketUpdater(m_guildId, "guild_chatroom", "log");
        }

    }
}
