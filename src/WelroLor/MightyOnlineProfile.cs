/*
 * Caches one player's online state and exposes it through typed properties. That state is the
 * public and private federated properties, plus content, clan and message-box JSON fetched from
 * online services. Property reads and writes are routed through the two federated accessors.
 * Commit, FullCommit and Reset send the edits, then revert the local copies and call Request to
 * re-fetch. Setting ProfileId loads cached profiles and, once the online process is fully
 * initialized, calls Request. Request runs a throttled fetch cycle through Request_, which batches
 * the service calls and raises Changed when any fetched JSON differs from the cached one. With
 * AutoUpdate on, that cycle repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rendavio.Online;
using Rendavio.Online.OMS;
using SimpleJSON;
using UnityEngine;

namespace WelroLor
{
    public class MightyOnlineProfile : IProfileAccessor
    {
        /// <summary>
        /// FromPlayerProfile writes this value into the Version property.
        /// </summary>
        public const string ProfileVersion = "0.1.2016113001";

        /// <summary>
        /// Guards the three cached profile references, which service callbacks replace while other
        /// code reads them.
        /// </summary>
        public object m_lock = new object();

        /// <summary>
        /// Both accessors are built over this object in the constructor. Lookups consult them in a
        /// fixed order that differs per method.
        /// </summary>
        IProfileAccessor m_privateFederated;
        IProfileAccessor m_publicFederated;

        // group accessors
        public StashedGearAccessor            StashedGear;
        public EquipedGearAccessor            GearSlots;
        public MaterialsAccessor              Materials;
        public GameStatsAccessor              Stats;

        public MightyOnlineProfile()
        {
            // The group accessors get this object as Owner, so they share its state and federated
            // properties.
            StashedGear = new StashedGearAccessor { Owner = this };
            GearSlots = new EquipedGearAccessor { Owner = this };
            Materials = new MaterialsAccessor { Owner = this };
            Stats = new GameStatsAccessor { Owner = this };

            m_privateFederated = new MightyPrivateFederatedProfile(this);
            m_publicFederated = new MightyPublicFederatedProfile(this);
        }

        // profile container accessor

        public Rendavio.Online.RendezVous.ContentProfile ContentProfile
        {
            // These cached profiles are set from the guild service by the ProfileId setter and
            // replaced by the Request_ callbacks. Each read or write takes m_lock.
            get { lock (m_lock) { return m_contentProfile_; } }
            private set { lock (m_lock) { m_contentProfile_ = value; } }
        }

        public Rendavio.Online.OMS.FederatedProfile FederatedProfile
        {
            get { lock (m_lock) { return m_federatedProfile_; } }
            private set { lock (m_lock) { m_federatedProfile_ = value; } }
        }

        public Rendavio.Online.RendezVous.ClanProfile ClanProfile
        {
            get { lock (m_lock) { return m_clanProfile_; } }
            private set { lock (m_lock) { m_clanProfile_ = value; } }
        }

        public PropertyInfo GetPropertyType(string index)
        {
            // The public accessor is asked first. The private one is asked only when the public
            // one returns null.
            PropertyInfo propInfo = m_publicFederated.GetPropertyType(index);

            if (propInfo == null)
            {
                propInfo = m_privateFederated.GetPropertyType(index);
            }
            return propInfo;
        }

        public List<string> GetEditablePropertyNames() 
        {
            List<string> propertyNames = new List<string>();
            // Private names come before public names. A name known to both accessors appears twice
            // in the list.
            propertyNames.AddRange(m_privateFederated.GetEditablePropertyNames());
            propertyNames.AddRange(m_publicFederated.GetEditablePropertyNames());
            return propertyNames;
        }

        public bool ContainsKey(string propertyName)
        {
            if (m_privateFederated.ContainsKey(propertyName))
            {
                return true;
            }
            else if (m_publicFederated.ContainsKey(propertyName))
            {
                return true;
            }
            return false;
        }

        public object this[string index]
        {
            get
            {
                // On read the private accessor wins over the public one. A name neither accessor
                // contains yields null, so the typed property getters below fail when they cast or
                // unbox it.
                if (m_privateFederated.ContainsKey(index))
                {
                    return m_privateFederated[index];
                }
                else if (m_publicFederated.ContainsKey(index))
                {
                    return m_publicFederated[index];
                }
                return null;
            }
            set
            {
                // On write the value goes to every accessor that contains the name, which may be
                // both. A name unknown to both is silently dropped.
                if (m_privateFederated.ContainsKey(index))
                {
                    m_privateFederated[index] = value;
                }
                if (m_publicFederated.ContainsKey(index))
                {
                    m_publicFederated[index] = value;
                }
            }
        }

        /// <summary>
        /// Builds {"public":{...},"private":{...}} from every editable property and sends it as a
        /// "full" update. When the service call completes, both accessors discard their local edits
        /// and the profile is re-fetched.
        /// </summary>
        public void FullCommit()
        {
            JSONClass dataNode = new JSONClass();

            // serialize public properties
            JSONClass publicNodes = new JSONClass();
            dataNode["public"] = publicNodes;
            foreach (string propName in m_publicFederated.GetEditablePropertyNames())
            {
                object val = m_publicFederated[propName];
                // Only Int32, String and Single values are serialized. A property holding any
                // other type, or null, is left out of the payload.
                if (val is System.Int32) publicNodes.Add(propName, new JSONData((System.Int32)val));
                if (val is System.String) publicNodes.Add(propName, new JSONData((System.String)val));
                if (val is System.Single) publicNodes.Add(propName, new JSONData((System.Single)val));
            }

            // serialize private properties
            JSONClass privateNodes = new JSONClass();
            dataNode["private"] = privateNodes;
            foreach (string propName in m_privateFederated.GetEditablePropertyNames())
            {
                object val = m_privateFederated[propName];
                if (val is System.Int32) privateNodes.Add(propName, new JSONData((System.Int32)val));
                if (val is System.String) privateNodes.Add(propName, new JSONData((System.String)val));
                if (val is System.Single) privateNodes.Add(propName, new JSONData((System.Single)val));
            }

            // full commit 
            Rendavio.Online.Guild.GuildService guildService = OnlineMainProcess.GuildService;

            var args = new Dictionary<string, string>();
            args["data"] = JsonHelper.ToJson(dataNode);
            args["type"] = "full";

            AsyncValue<JSONNode> profile = guildService.OnlineMobileServices.SetPlayerFederatedProfileGameData(args);
            // Reverting before Request means the re-fetched server state replaces the local edits
            // rather than being merged with them.
            profile.Then += () =>
            {
                m_publicFederated.Revert();
                m_privateFederated.Revert();
                Request();
            };
        }

        public void Reset()
        {
			Rendavio.Online.Guild.GuildService guildService = OnlineMainProcess.GuildService;

			var args = new Dictionary<string, string>();
            // An empty object sent as a full update replaces the stored game data. Completion then
            // follows the same revert-and-refetch path as FullCommit.
            args["data"] = "{}";
            args["type"] = "full";

            AsyncValue<JSONNode> profile = guildService.OnlineMobileServices.SetPlayerFederatedProfileGameData(args);
            profile.Then += () =>
            {
                m_publicFederated.Revert();
                m_privateFederated.Revert();
                Request();
            };
        }

        public bool HasDefaultValue(string propertyName)
        {
            // Unlike the indexer, this checks the public accessor before the private one. A name
            // in neither returns false.
            if (m_publicFederated.ContainsKey(propertyName))
            {
                return m_publicFederated.HasDefaultValue(propertyName);
            }
            else if (m_privateFederated.ContainsKey(propertyName))
            {
                return m_privateFederated.HasDefaultValue(propertyName);
            }
            return false;
        }

        /// <summary>
        /// When the public "Version" property still holds its default value, each accessor commits
        /// its own changes and a fetch follows. Otherwise the whole profile is rebuilt and sent by
        /// FullCommit.
        /// </summary>
        public void Commit()
        {
            if (m_publicFederated.HasDefaultValue("Version"))
            {
                m_publicFederated.Commit();
                m_privateFederated.Commit();
                Request();
            }
            else
            {
                FullCommit();
            }
        }

        /// <summary>
        /// Copies the saved player profile into the online properties; Commit then sends them.
        /// </summary>
        public void FromPlayerProfile(MightyPlayerProfile playerProfile, PlayerProfileData data)
        {
            // These assignments only change the local properties through the indexer. Nothing is
            // sent until a commit.
            Version = ProfileVersion;
            Metascore = playerProfile.Metascore;
            Level = playerProfile.Experience.CurrentLevel;
            Experience = (int)playerProfile.Experience.CurrentExperience;
            Skills = data.m_skillsId;
            SoftCurrency = (int)playerProfile.Resources.SoftCurrency;
            HardCurrency = (int)playerProfile.Resources.HardCurrency;

            uint[,] materials = playerProfile.Resources.Materials;
            for (int i = 0; i < MightyResourcesPack.MaterialCount; ++i)
            {
                List<uint> counts = new List<uint>();
                for (int j = 0; j < MightyResourcesPack.MaterialElementCount; ++j)
                {
                    counts.Add(materials[i, j]);
                }
                // Each material type is stored as a bracketed, comma-joined list of its element
                // counts. For example, counts 3, 0 and 7 become "[3,0,7]".
                Materials[(MaterialType)i] = "[" + string.Join(",", counts) + "]";
            }
        }

        public void Revert()
        {
            // Discards uncommitted local edits in both accessors without contacting the service.
            m_publicFederated.Revert();
            m_privateFederated.Revert();
        }

        #region Properties
        public string Name
        {
            get { return (string)this["Name"]; }
            set { this["Name"] = value; }
        }

        public float Metascore
        {
            get { return (float)this["Metascore"]; }
            set { this["Metascore"] = value; }
        }

        public string Version
        {
            get { return (string)this["Version"]; }
            set { this["Version"] = value; }
        }

        /// <summary>
        /// Read-only value taken from content["metadata"]["score"]. It is 0 when no content profile
        /// or no such entry is cached.
        /// </summary>
        public int Score
        {
            get { return GetContentPropertyInt("metadata", "score"); }
        }

		public string Model
		{
			get { return (string)this["Model"]; }
			set { this["Model"] = value; }
		}

        public int Level
        {
            get { return (int)this["Level"]; }
            set { this["Level"] = value; }
        }

        public int Experience
        {
            get { return (int)this["Experience"]; }
            set { this["Experience"] = value; }
        }

        public List<string> Skills
        {
            get 
            {
                // The stored form is "[a,b,c]". The first and last characters are cut off and the
                // rest is split on commas, so "[]" gives an empty list and "[x,y]" gives ["x",
                // "y"]. Entries are not unquoted or trimmed.
                string sSkills = (string)this["Skills"];
                string likeJson = sSkills.Substring(1, sSkills.Length - 2);
                if (likeJson.Length == 0)
                    return new List<string>();
                return new List<string>(likeJson.Split(','));
            }

            set
            {
                // Writes the inverse of the getter's format. For example, ["x", "y"] becomes
                // "[x,y]".
                this["Skills"] = "[" + string.Join(",", value.ToArray()) + "]";
            }
        }

        public int AP
        {
            get { return (int)this["AP"]; }
            set { this["AP"] = value; }
        }

        public int SoftCurrency
        {
            get { return (int)this["SoftCurrency"]; }
            set { this["SoftCurrency"] = value; }
        }

        public int HardCurrency
        {
            get { return (int)this["HardCurrency"]; }
            set { this["HardCurrency"] = value; }
        }

        public long GuildId
        {
            get
            {
                // Only the first membership is consulted. The value is -1 when no clan profile is
                // cached or the memberships array is empty.
                var clanProfile = ClanProfile;
                if (clanProfile == null)
                    return -1L;
                else if (clanProfile["memberships"].AsArray.Count > 0)
                    return Convert.ToInt64(clanProfile["memberships"].AsArray[0].AsObject["clan"].AsObject["id"].Value);

                return -1L;
            }
        }

        /// <summary>
        /// Like GuildId, this and GuildRole read the first membership and fall back to an empty
        /// string.
        /// </summary>
        public string GuildName
        {
            get
            {
                var clanProfile = ClanProfile;
                if (clanProfile == null)
                    return string.Empty;
                else if (clanProfile["memberships"].AsArray.Count > 0)
                    return clanProfile["memberships"][0]["clan"]["name"].Value;

                return string.Empty;
            }
        }

        public string GuildRole
        {
            get
            {
                var clanProfile = ClanProfile;
                if (clanProfile == null)
                    return string.Empty;
                else if (clanProfile["memberships"].AsArray.Count > 0)
                    return clanProfile["memberships"][0]["role"].Value;

                return string.Empty;
            }
        }

        public JSONArray GuildInvitations
        {
            get
            {
                // A fresh empty array is returned while no clan profile is cached. The
                // applications and bans getters below follow the same rule.
                var clanProfile = ClanProfile;
                if (clanProfile == null)
                    return new JSONArray();
                return clanProfile["invitations"].AsArray;
            }
        }

        public JSONArray GuildApplications
        {
            get
            {
                var clanProfile = ClanProfile;
                if (clanProfile == null)
                    return new JSONArray();
                return clanProfile["applications"].AsArray;
            }
        }

        public JSONArray GuildBans
        {
            get
            {
                var clanProfile = ClanProfile;
                if (clanProfile == null)
                    return new JSONArray();
                return clanProfile["bans"].AsArray;
            }
        }
        #endregion

        #region ClientMessages

        public JSONNode MessageBox
        {
            get { return _MessageBox; }
            set { _MessageBox = value; }
        }

        JSONNode _MessageBox;

        public List<HoustonMessageReader> Messages
        {
            get { return _Messages; }
            set { _Messages = value; }
        }

        List<HoustonMessageReader> _Messages;

        public int UnreadMessageCount
        {
            get
            {
                // Counts come from Messages, which Request_ rebuilds only when the message box
                // JSON changes.
                if (MessageBox == null)
                    return 0;
                return Messages.Count(it => it.Status == "unread");
            }
        }
        
        public int AutoReadMessageCount
        {
            get
            {
                if (MessageBox == null)
                    return 0;
                return Messages.Count(it => it.IsAutoRead);
            }
        }

        public int AvailableMessageCount
        {
            // Counts raw entries of the message box. This can be one more than Messages.Count,
            // because Request_ removes the first auto-deleted message from Messages but not from
            // MessageBox.
            get
            {
                if (MessageBox == null)
                    return 0;
                return MessageBox.AsArray.Count;
            }
        }

        public AsyncValue<JSONNode> RequestMessageBox()
        {
            var guildService = OnlineMainProcess.GuildService;
            var houston = OnlineMainProcess.OnlineMobileServices;
            
            // Returns null for any profile other than the local player's. Request_ checks the same
            // condition before calling it.
            if (m_profileId == guildService.GetPlayerProfileId())
            {
                var ret = houston.GetMessageBox(null);
                return ret;
            }
            return null;
        }

        #endregion

        #region ProfileId
        public string ProfileId
        {
            get
            {
                return m_profileId;
            }
            set
            {
                // m_profileId is stored before the three lookups, since both the lookups and
                // Request use it. The cached profiles are replaced synchronously, and a fetch
                // starts only if the online process is fully initialized.
                var guildService = OnlineMainProcess.GuildService;
                
                m_profileId = value;
                ContentProfile = guildService.GetContentProfile(m_profileId);
                FederatedProfile = guildService.GetFederatedProfileByProfileId(m_profileId);
                ClanProfile = guildService.GetClanProfile(m_profileId);
                
                if (OnlineMainProcess.Instance.IsFullyInitialized)
                    Request();
            }
        }
        string m_profileId = string.Empty;

        /// <summary>
        /// An empty metadata name reads from the content root. Any missing level returns
        /// defaultValue. For example, Score reads "metadata" then "score", falling back to 0.
        /// </summary>
        int GetContentPropertyInt(string metadata, string propertyName, int defaultValue = 0)
        {
            var content = ContentProfile;
            if (content == null) return defaultValue;
            var objMetadata = metadata != string.Empty ? content[metadata] : content;
            if (objMetadata == null) return defaultValue;
            var jsonValue = objMetadata[propertyName];
            if (jsonValue == null) return defaultValue;
            return objMetadata[propertyName].AsInt;
        }

        /// <summary>
        /// Same lookup chain as GetContentPropertyInt, but it returns the node's ToString() text.
        /// </summary>
        string GetContentPropertyString(string metadata, string propertyName, string defaultValue = "")
        {
            var content = ContentProfile;
            if (content == null) return defaultValue;
            var objMetadata = metadata != string.Empty ? content[metadata] : content;
            if (objMetadata == null) return defaultValue;
            var jsonValue = objMetadata[propertyName];
            if (jsonValue == null) return defaultValue;
            return objMetadata[propertyName].ToString();
        }
        #endregion

        #region AutoRequest

        /// <summary>
        /// Seconds between fetches while AutoUpdate keeps a request alive.
        /// </summary>
        const double m_requestAutoUpdateDuration = 30;

        Rendavio.Online.RendezVous.ContentProfile m_contentProfile_;

        Rendavio.Online.OMS.FederatedProfile m_federatedProfile_;

        Rendavio.Online.RendezVous.ClanProfile m_clanProfile_;

        /// <summary>
        /// Zero ticks marks that no fetch has happened yet, which lets the first update pass
        /// straight through.
        /// </summary>
        DateTime m_lastRequest = new DateTime();

        /// <summary>
        /// Positive values are the seconds that must pass since m_lastRequest before the next
        /// fetch. A value of -1 means a fetch is in flight and blocks new ones.
        /// </summary>
        double m_requestMinDuration = 1;

        /// <summary>
        /// Raised at most once per batch in which fetched data differed from the cache. It can also
        /// be raised later from the clan callback.
        /// </summary>
        public System.Action Changed;
        /// <summary>
        /// Incremented by callbacks when fetched JSON differs from the cache. Interlocked.Exchange
        /// reads it and resets it to zero in one step, so a burst of changes raises Changed once.
        /// </summary>
        int m_dataUpdated;

        public bool AutoUpdate
        {
            set 
            {
                m_autoUpdate = value;
                // Turning the flag on starts a fetch only while the application is playing.
                // Turning it off lets the pending request complete after its next fetch.
                if (value && Application.isPlaying) 
                {
                    Request();
                }
            }
            get
            {
                return m_autoUpdate;
            }
        }

        bool m_autoUpdate = false;

        /// <summary>
        /// The single shared request. Concurrent callers receive the same object until it completes
        /// or fails.
        /// </summary>
        Async m_requestInProgress;

        /// <summary>
        /// Starts or joins the fetch cycle. While a cycle waits out the 30-second auto-update
        /// delay, calling this lowers the wait to 1 second so the next fetch comes sooner.
        /// </summary>
        public Async Request()
        {
            // force immediate updates
            if (m_requestInProgress == null || m_requestMinDuration > 0.0)
                m_requestMinDuration = 1;

            // After the delay is reset, an existing request is returned unchanged rather than
            // starting another.
            if (m_requestInProgress != null) return m_requestInProgress;
            m_requestInProgress = new Async();
            // Runs each time the request raises Updated and decides from the elapsed time whether
            // to fetch now.
            m_requestInProgress.Updated += () =>
            {
                DateTime now = DateTime.Now;
                double durationSeconds = (now - m_lastRequest).TotalSeconds;

                // A fetch starts on the very first update, or once the wait has passed. For
                // example, after an auto-update fetch ends at T, the wait is 30, and an update at
                // T+31 fetches again.
                if (m_lastRequest.Ticks == 0 || (m_requestMinDuration > 0.0 && durationSeconds > m_requestMinDuration))
                {
                    m_lastRequest = now;
                    // Setting -1 keeps further Updated calls from starting a second fetch until
                    // this one reports back.
                    m_requestMinDuration = -1;
                    var capturedNow = now;
                    var updated = new Action(() =>
                    {
                        if (!AutoUpdate)
                        {
                            // The request is completed and cleared, so the next Request call
                            // creates a new one.
                            m_requestInProgress.EmitThen();
                            m_requestInProgress = null;
                        }
                        else
                        {
                            // In auto-update mode the request stays pending, and the timer
                            // restarts from when this fetch began.
                            m_lastRequest = capturedNow;
                            m_requestMinDuration = m_requestAutoUpdateDuration;
                        }
                    });
                    if (m_profileId != string.Empty)
                    {
                        Async request = Request_();
                        request.Then += updated;
                        // Failure is forwarded and the pending request is cleared, so the next
                        // Request starts a new one.
                        request.Except += () =>
                        {
                            var failed = m_requestInProgress;
                            m_requestInProgress = null;
                            m_requestMinDuration = 1;
                            // The stored failure is assigned only after m_requestInProgress is
                            // cleared, so handlers reacting to it can start a new request.
                            failed.FailedValue = request.FailedValue;
                        };
                    }
                    else
                    {
                        // Without a profile id nothing is fetched, and the cycle is treated as
                        // finished at once.
                        updated.Invoke();
                    }
                }
            };

            return m_requestInProgress;
        }

        /// <summary>
        /// Starts the clan, federated, content and message-box requests that are enabled by the
        /// online configuration. The returned counter completes when the federated step calls
        /// EmitThen. A failure of the clan, federated or content request is copied onto the
        /// counter.
        /// </summary>
        Async Request_()
        {
            var guildService = OnlineMainProcess.GuildService;

            var requests = new AsyncCounter();

            requests.Then += () => 
            {
                // Reads and clears the change counter. Changed is raised only if at least one
                // callback saw different JSON.
                if (Interlocked.Exchange(ref m_dataUpdated, 0) != 0 &&
                    Changed != null)
                    Changed();
            };

            // clan profile
            if (OnlineMainProcess.Instance.IsUsingRendezVous)
            {
                // The clan result is applied through MainThreadThen, so it may arrive after the
                // counter has already completed.
                var clan = guildService.RequestClanProfile(m_profileId);
                clan.MainThreadThen += () =>
                {
                    var oldClanProperties = ClanProfile;
                    var oldJSon = oldClanProperties != null ? oldClanProperties.ToString() : null;
                    ClanProfile = clan.Value;

                    // The comparison is done on the serialized JSON text. A first result always
                    // counts as a change, because the old text is null.
                    if (oldJSon != clan.Value.ToString())
                        Interlocked.Increment(ref m_dataUpdated);
                    // This lands on the main thread, possibly after the batch has ended: it then
                    // raises Changed itself.
                    if (requests.Triggered && Interlocked.Exchange(ref m_dataUpdated, 0) != 0 && Changed != null)
                        Changed();
                };
                clan.Except += () =>
                {
                    requests.FailedValue = clan.FailedValue;
                };
            }

            // federated profile
            Action RequestFederatedProfile = () =>
            {
                // Without Houston there is no federated profile to fetch, and the batch completes
                // immediately through EmitThen.
                if (OnlineMainProcess.Instance.IsUsingHouston)
                {
                    string currentFederatedId = guildService.GetFederatedId(m_profileId);
                    var profile = guildService.RequestFederatedProfile(currentFederatedId);
                    profile.Then += () =>
                    {
                        var oldProperties = FederatedProfile;
                        var oldJSon = oldProperties != null ? oldProperties.ToString() : null;
                        FederatedProfile = profile.Value;

                        string sJSon = profile.Value.ToString();
                        // Completion of the whole batch is tied to this callback, so a federated
                        // change is counted before Changed is evaluated.
                        if (oldJSon != sJSon)
                            Interlocked.Increment(ref m_dataUpdated);
                        
                        // Requests are finished
                        requests.EmitThen();
                    };
                    profile.Except += () =>
                    {
                        requests.FailedValue = profile.FailedValue;
                    };
                }
                else
                {
                    requests.EmitThen();
                }
            };
            // The federated request waits for the content profile only when RendezVous is used and
            // no federated id is known yet for this profile.
            bool deferedRequestFederatedProfile = false;
            string federatedId = guildService.GetFederatedId(m_profileId);
            // if we got the identifier, request the profile straight away
            if (federatedId != null || !OnlineMainProcess.Instance.IsUsingRendezVous)
            {
                RequestFederatedProfile();
            }
            else
            {
                deferedRequestFederatedProfile = true;
            }
            
            // content profile
            if (OnlineMainProcess.Instance.IsUsingRendezVous)
            {
                // The content profile is stored without any change comparison, so on its own it
                // never raises Changed.
                var content = guildService.RequestContentProfile(m_profileId);
                content.Then += () =>
                {
                    ContentProfile = content.Value;
                    
                    // if federated was defered, request it here after federated id was updated
                    if (deferedRequestFederatedProfile)
                        RequestFederatedProfile();
                    
                };
                content.Except += () =>
                {
                    requests.FailedValue = content.FailedValue;
                };
            }

            // only request Messages if houston AND you are a client
            if (OnlineMainProcess.Instance.IsUsingHouston && m_profileId == guildService.GetPlayerProfileId())
            {
                // The local-player check above guarantees this call returns a request rather than
                // null.
                var messageBox = RequestMessageBox();
                messageBox.MainThreadThen += () =>
                {
                    var oldMessageBoxJSon = MessageBox != null ? MessageBox.ToString() : string.Empty;
                    MessageBox = messageBox.Value;
                    var sJSon = MessageBox.ToString();
                    if (oldMessageBoxJSon != sJSon)
                    {
                        Interlocked.Increment(ref m_dataUpdated);
                        
                        // Messages is rebuilt from the new box only when its text changed. An
                        // unchanged box keeps the earlier list, including any earlier removal.
                        Messages = MessageBox.AsArray.Children.Select(it => new HoustonMessageReader { Header = it }).ToList();
                        
                        // Only the first automatic read message get deleted every time you ask them
                        var firstDelete = Messages.Where(it => it.IsAutoRead && it.IsDeleteOnRead && it.Status == "unread").FirstOrDefault();
                        if (firstDelete != null)
                        {
                            // Removing the message from the list before Read() keeps it out of the
                            // counts while the box entry is still present.
                            Messages.Remove(firstDelete);
                            firstDelete.Read();
                        }
                    }
                };
            }

            // Callers wait on this counter, whose completion is driven by the federated step, not
            // by the other requests.
            return requests;
        }

        #endregion
    }
}
