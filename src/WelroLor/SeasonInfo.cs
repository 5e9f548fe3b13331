/*
 * Turns the guild season JSON into typed fields: rank, title, start and end dates, and chapters
 * with their objectives. All parsing happens in the JSon setter, which also keeps the raw object.
 * The nested Endless and WarEffort proxies read further values from that object on every access
 * rather than copying them. The time helpers compare the parsed dates with the local clock and
 * pass remaining spans to the guild service for formatting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rendavio;
using Rendavio.Online.Guild;
using SimpleJSON;

namespace WelroLor
{
    public class SeasonInfo
    {
        public int GuildRank { get; set; }
        
        public ChapterInfo CurrentChapter { get; set; }
        public string Name { get; set; }
        public List<ChapterInfo> Chapters { get; set; }
        public DateTime Started;
        public DateTime Ended;

        /// <summary>
        /// Starts as an empty object so JSon is non-null before the first assignment, which
        /// MightyGuild's change check relies on.
        /// </summary>
        private JSONClass m_json = new JSONClass();
        
        public SeasonInfo()
        {
        }


        public JSONClass JSon
        {
            get { return m_json; }
            // Every derived field is rebuilt from the new object. If a date is not in yyyyMMdd
            // form, ParseExact throws FormatException after m_json, GuildRank and Name have
            // already been replaced.
            set
            {
                GuildService service = OnlineMainProcess.GuildService;

                JSONClass serverJson = value;
                m_json = serverJson;

                GuildRank = serverJson["guild_rank"]["guild_rank"].AsInt;
                // Example: title "Season {SeasonId}" with id "3" gives "Season 3".
                Name = serverJson["season_configuration"]["title"].Value.Replace("{SeasonId}", serverJson["season_configuration"]["id"].Value);

                var inv = CultureInfo.InvariantCulture;
                var format = "yyyyMMdd";
                Started = DateTime.ParseExact(serverJson["season_configuration"]["start_date"].Value, format, inv);
                Ended = DateTime.ParseExact(serverJson["season_configuration"]["end_date"].Value, format, inv);
                Chapters = new List<ChapterInfo>();
                int i = 0;
                int currentChapter = serverJson["season_progress"]["current_chapter"].AsInt;
                // Progress and configuration chapters are paired by index: the i-th progress entry
                // supplies objective progress, and the i-th configuration entry supplies title,
                // rewards and start date.
                foreach (JSONClass objective in serverJson["season_progress"]["chapters"].AsArray) {
                    var configJson = serverJson["season_configuration"]["chapters"][i];
                    var chapter = new ChapterInfo();
                    chapter.RewardGp = configJson["rewards"]["gp"].AsInt;
                    chapter.Title = configJson["title"].Value;
                    chapter.Description = configJson["description"].Value;
                    chapter.Name = string.Format("Chapter {0}", i + 1);
                    // current_chapter is zero-based: with 2, chapters 0 and 1 are cleared and
                    // chapter 2, named "Chapter 3", is current.
                    chapter.IsCleared = i < currentChapter;
                    chapter.IsCurrent = i == currentChapter;
                    chapter.IsAvailable = configJson["is_available"].AsBool;
                    chapter.StartDate = DateTime.ParseExact((string)configJson["start_date"], format, inv);
                    var obejctives = new List<ObjectiveInfo>();
                    foreach (KeyValuePair<string, JSONNode> KVP in objective.AsObject) {
                        // Keys encode action_count_target and the value is current progress.
                        // Example: "kill_10_boss" with 4 gives Action "kill", Count 10, Target
                        // "boss", Current 4; "win_5_guild_war" splits into four parts and is
                        // skipped.
                        var nameSplit = KVP.Key.Split('_');
                        if (nameSplit.Length != 3) {
                            Debug.LogError("Season quest name should have 3 components (action, count, target). Only " 
                                + nameSplit.Length + " in '" + KVP.Key + "'. Ignoring this one.");
                            continue;
                        }
                        var infos = new ObjectiveInfo();
                        infos.Action = nameSplit[0];
                        infos.Target = nameSplit[2];
                        // Non-numeric or negative counts are logged and skipped; zero is accepted.
                        if (!Int32.TryParse(nameSplit[1], out infos.Count) || infos.Count < 0) {
                            Debug.LogError(
                                "Wrong format for season quest name. Should have 3 components (action, count, target) with count being"
                                    + " a positive integer. Got '" + nameSplit[1] + "'. Ignoring this one.");
                            continue;
                        }
                        infos.Current = KVP.Value.AsInt;
                        obejctives.Add(infos);
                    }
                    chapter.Objectives = obejctives;
                    Chapters.Add(chapter);
                    if (i == currentChapter)
                        CurrentChapter = chapter;
                    i++;
                }
            }
        }

        /// <summary>
        /// Dates parsed from yyyyMMdd fall at midnight, so by the local clock the season starts at
        /// midnight of its start date and finishes only after midnight of its end date.
        /// </summary>
        public bool HasStarted { get { return Started <= DateTime.Now; } }
        public bool HasFinished { get { return Ended < DateTime.Now; } }
        public string FinishIn {
            get {
                GuildService service = OnlineMainProcess.GuildService;
                // Negative once the end has passed; how such spans are shown is up to the service.
                TimeSpan finishIn = Ended - DateTime.Now; 
                return service.ConvertTimeTimeSpanToString(finishIn);
            }
        }

        public string StartIn {
            get {
                GuildService service = OnlineMainProcess.GuildService;
                TimeSpan startIn = Started - DateTime.Now; 
                return service.ConvertTimeTimeSpanToString(startIn);
            }
        }

        /// <summary>
        /// Reads from the season's current JSON on each access, so values follow later JSon
        /// assignments without re-creating the proxy.
        /// </summary>
        public class EndlessInfoProxy
        {
            private SeasonInfo _season;
            private WarEffortInfoProxy _warEffort;

            public EndlessInfoProxy(SeasonInfo season)
            {
                _season = season;
            }

            public SeasonInfo season {
                get { return _season; }
            }

            /// <summary>
            /// Builds a new list on every read, one EndlessTime per endless_days element, each made
            /// from that element's string value.
            /// </summary>
            public List<EndlessTime> ActiveDays {
                get {
                    var res = new List<EndlessTime>();
                    foreach (var it in season.JSon["season_configuration"]["endless_days"].AsArray) {
                        res.Add(new EndlessTime(it.Value));
                    }
                    return res;
                }
            }

            /// <summary>
            /// Active when any listed day reports IsCurrent; false when the list is empty.
            /// </summary>
            public bool IsActive {
                get {
                    if (ActiveDays == null) {
                        return false;
                    }
                    foreach (var it in ActiveDays) {
                        if (it.IsCurrent) {
                            return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Created once and reused; it holds the season rather than its JSON, so it stays in
            /// step with later assignments.
            /// </summary>
            public WarEffortInfoProxy WarEffort {
                get {
                    if (_warEffort == null) {
                        _warEffort = new WarEffortInfoProxy(_season);
                    }
                    return _warEffort;
                }
            }

            public class WarEffortInfoProxy
            {
                private SeasonInfo _season;

                public WarEffortInfoProxy(SeasonInfo season)
                {
                    _season = season;
                }

                public int Amount {
                    get { return _season.JSon["season_progress"]["war_effort"]["amount"].AsInt; }
                }

                /// <summary>
                /// Dates here use the 20-digit yyyyMMddHHmmssffffff form, down to millionths of a
                /// second.
                /// </summary>
                public DateTime BonusEnd {
                    get { return _ParseDate(_season.JSon["season_progress"]["war_effort"]["bonus_end"]); }
                }

                public DateTime CooldownEnd {
                    get { return _ParseDate(_season.JSon["season_progress"]["war_effort"]["cooldown_end"]); }
                }
                
                public float GuildPointFactor {
                    get { return _season.JSon["season_progress"]["war_effort"]["gp_factor"].AsFloat; }
                }

                public DateTime LastActivation {
                    get { return _ParseDate(_season.JSon["season_progress"]["war_effort"]["last_activation"]); }
                }

                public int Level {
                    get { return _season.JSon["season_progress"]["war_effort"]["level"].AsInt; }
                }
                
                /// <summary>
                /// Each read builds a new list with one proxy per configured level.
                /// </summary>
                public List<WarEffortConfigProxy> LevelsConfiguration {
                    get {
                        return _season.JSon["season_configuration"]["war_effort"].AsArray.Children
                            .Select(it => new WarEffortConfigProxy(it)).ToList();
                    }
                }

                /// <summary>
                /// The state text must match a WarEffortState member name exactly, including case;
                /// anything else is logged and read as Unavailable.
                /// </summary>
                public WarEffortState State {
                    get {
                        var text = _season.JSon["season_progress"]["war_effort"]["state"].Value;
                        if (Enum.IsDefined(typeof(WarEffortState), text)) {
                            return (WarEffortState)Enum.Parse(typeof(WarEffortState), text);
                        } else {
                            Debug.LogError("Unable to parse enum value '" + text + "' for WarEffortState type.");
                            return WarEffortState.Unavailable;
                        }
                    }
                }

                /// <summary>
                /// A null node or a failed parse gives DateTime.MinValue, which TryParseExact
                /// leaves in its out parameter on failure, so callers can test for MinValue; the
                /// failure is also logged.
                /// </summary>
                private DateTime _ParseDate(JSONNode node)
                {
                    if (node == null) {
                        return DateTime.MinValue;
                    }
                    var date = DateTime.MinValue;
                    if (!DateTime.TryParseExact(node.Value, "yyyyMMddHHmmssffffff", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out date)) {
                        Debug.LogError("Unable to parse date '" + node.Value + "' in 'yyyyMMddHHmmssffffff' format");
                    }
                    return date;
                }

                public class WarEffortConfigProxy
                {
                    private JSONNode _node;

                    public WarEffortConfigProxy(JSONNode node)
                    {
                        _node = node;
                    }

                    public int Amount {
                        get { return _node["amount"].AsInt; }
                    }
                    
                    /// <summary>
                    /// A name that is not a GearElement member yields Count, which Rift's text
                    /// property renders as an empty word.
                    /// </summary>
                    public GearElement Element {
                        get {
                            var element = _node["element"].Value;
                            if (Enum.IsDefined(typeof(GearElement), element)) {
                                return (GearElement)Enum.Parse(typeof(GearElement), element);
                            }
                            return GearElement.Count;
                        }
                    }

                    public float GuildPointsFactor {
                        get { return _node["gp_factor"].AsFloat; }
                    }

                    public int Level {
                        get { return _node["level"].AsInt; }
                    }
                    
                    public int Quality {
                        get { return _node["quality"].AsInt; }
                    }
                }
            }
        }
        
        private EndlessInfoProxy _endless;

        /// <summary>
        /// Created on first access and kept for the life of this SeasonInfo.
        /// </summary>
        public EndlessInfoProxy Endless {
            get {
                if (_endless == null) {
                    _endless = new EndlessInfoProxy(this);
                }
                return _endless;
            }
        }
    }
}
