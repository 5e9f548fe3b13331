// Stand-in for the game's servers (Houston, RendezVous, UbiServices REST): RendezVous (clans, content storage, the game's "mighty" guild service).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer
{
    public partial class Server
    {
        private const int c_maxMembers = 50;

        /// <summary>
        /// An application, invitation or ban: who it is about, who made it, its text (plea,
        /// message or reason) and date.
        /// </summary>
        private class Entry
        {
            public string ProfileId;
            public string By;
            public string Text;
            public string Date;
        }

        private class Member
        {
            public string ProfileId;
            public string Role;
            public string Date;
        }

        private class Clan
        {
            public long Id;
            public string Category;
            public string Name;
            public string Tag;
            public string CountryCode;
            public string ApplicationStatus;
            public string Created;
            public JsonObject Metadata = new JsonObject();
            public List<Member> Members = new List<Member>();
            public List<Entry> Applications = new List<Entry>();
            public List<Entry> Invitations = new List<Entry>();
            public List<Entry> Bans = new List<Entry>();
            // Season progress: per chapter, (action, target) -> amount; then the war effort.
            public int CurrentChapter;
            public List<Dictionary<string, int>> Progress = new List<Dictionary<string, int>>();
            public int WarEffort;
        }

        private class Content
        {
            public string Id;
            public string Type;
            public string Owner;
            public JsonObject Document = new JsonObject();
            public string Created;
            public string Modified;
        }

        private Dictionary<long, Clan> m_clans;
        private Dictionary<string, Content> m_contents;
        private long m_nextClanId;

        // Season chapters: objective keys "action_count_target" and the guild points each gives.
        private static readonly string[][] s_chapterObjectives =
        {
            new[] { "kill_100_enemy", "complete_3_dungeon" },
            new[] { "kill_250_enemy", "collect_1000_gold" },
            new[] { "kill_5_boss", "complete_10_dungeon" }
        };
        private static readonly int[] s_chapterPoints = { 100, 200, 300 };
        private static readonly DateTime s_seasonStart = DateTime.Today.AddDays(-7);

        private void ResetRendezVous()
        {
            m_clans = new Dictionary<long, Clan>();
            m_contents = new Dictionary<string, Content>();
            m_nextClanId = 1001;
        }

        private Reply RendezVous(Call call)
        {
            string me = ProfileOfTicket(call);
            if (me == null || !call.Headers.ContainsKey("Ubi-AppId"))
                return Error(401, "Ubi-AppId and a ubi_v1 ticket expected");
            // /public/<service>/vN/<service>/...
            string[] rest = call.Path.Skip(4).ToArray();
            switch (call.Seg(1))
            {
                case "clans":
                    return Clans(call, me, rest);
                case "gameinfo_storage":
                    return Storage(call, me, rest);
                case "mighty":
                    return Mighty(call, me, rest);
                default:
                    return Error(404, "unknown service " + call.Seg(1));
            }
        }

        #region Clans

        private Reply Clans(Call call, string me, string[] rest)
        {
            if (rest.Length == 0)
                return Error(404, "category expected");
            string category = rest[0];
            string m = call.Method;
            if (rest.Length == 1)
                return m == "POST" ? CreateClan(call, me, category) : Ok(PageReply("clans", Search(call, category, me, false), call));
            if (rest[1] == "profiles")
            {
                if (rest.Length == 2)
                {
                    var profiles = SplitList(call.Q("profileIds")).Select(id => (JsonNode)ClanProfile(id == "me" ? me : id));
                    return Ok(new JsonObject { ["profiles"] = new JsonArray(profiles.ToArray()) });
                }
                string profileId = rest[2] == "me" ? me : rest[2];
                JsonObject profile = ClanProfile(profileId);
                if (rest.Length == 3)
                    return Ok(profile);
                JsonArray list = profile[rest[3]] as JsonArray;
                return list == null ? Error(404, "unknown list " + rest[3]) : Ok(PageReply(rest[3], list.Select(Clone), call));
            }

            long clanId;
            Clan clan;
            if (!long.TryParse(rest[1], out clanId) || !m_clans.TryGetValue(clanId, out clan) || clan.Category != category)
                return Error(404, "no such clan");
            if (rest.Length == 2)
            {
                if (m == "GET")
                    return Ok(ClanJson(clan));
                if (RoleOf(clan, me) != "leader")
                    return Error(403, "only the leader may change or delete the clan");
                if (m == "DELETE")
                {
                    m_clans.Remove(clan.Id);
                    return Ok(new JsonObject { ["id"] = clan.Id, ["deleted"] = true });
                }
                if (m == "PUT")
                {
                    JsonObject body = call.BodyObject() ?? new JsonObject();
                    clan.Name = (string)body["name"] ?? clan.Name;
                    clan.Tag = (string)body["tag"] ?? clan.Tag;
                    clan.CountryCode = (string)body["countryCode"] ?? clan.CountryCode;
                    clan.ApplicationStatus = (string)body["applicationStatus"] ?? clan.ApplicationStatus;
                    if (body["metadata"] is JsonObject)
                        Merge(clan.Metadata, (JsonObject)body["metadata"]);
                    return Ok(ClanJson(clan));
                }
                return Error(405, m + " not allowed");
            }

            string listName = rest[2];
            if (rest.Length == 3)
            {
                if (m == "GET")
                {
                    JsonArray items = ClanJson(clan)[listName == "bans" ? "bannedMembers" : listName] as JsonArray;
                    if (items == null)
                        return Error(404, "unknown list " + listName);
                    string role = call.Q("role");
                    return Ok(PageReply(listName, items.Where(i => role == null || (string)i["role"] == role).Select(Clone), call));
                }
                JsonObject body = call.BodyObject() ?? new JsonObject();
                switch (m == "POST" ? listName : null)
                {
                    case "applications":
                        return Apply(clan, me, (string)body["plea"]);
                    case "invitations":
                        return Invite(clan, me, (string)body["profileId"], (string)body["message"]);
                    case "bans":
                        return Ban(clan, me, (string)body["profileId"], (string)body["reason"]);
                    default:
                        return Error(405, m + " not allowed");
                }
            }

            // /{clanId}/{members|applications|invitations|bans}/profiles/{pid|me}
            if (rest.Length != 5 || rest[3] != "profiles")
                return Error(404, "unknown path");
            string target = rest[4] == "me" ? me : rest[4];
            switch (listName + " " + m)
            {
                case "members PUT":
                    return SetRole(clan, me, target, (string)(call.BodyObject() ?? new JsonObject())["role"]);
                case "members DELETE":
                    return RemoveMember(clan, me, target);
                case "bans DELETE":
                    return Answer(clan, me, target, clan.Bans, true, false);
                case "invitations PUT":
                    return target != me ? Error(403, "only the invitee may accept") : Answer(clan, me, target, clan.Invitations, false, true);
                case "invitations DELETE":
                    return Answer(clan, me, target, clan.Invitations, target != me, false);
                case "applications PUT":
                    return Answer(clan, me, target, clan.Applications, true, true);
                case "applications DELETE":
                    return Answer(clan, me, target, clan.Applications, target != me, false);
                default:
                    return Error(405, m + " not allowed");
            }
        }

        private Reply CreateClan(Call call, string me, string category)
        {
            JsonObject body = call.BodyObject();
            if (body == null || string.IsNullOrEmpty((string)body["name"]))
                return Error(400, "name expected");
            if (m_clans.Values.Any(c => c.Category == category && FindMember(c, me) != null))
                return Error(409, "already in a clan of this category");
            if (m_clans.Values.Any(c => c.Category == category && string.Equals(c.Name, (string)body["name"], StringComparison.OrdinalIgnoreCase)))
                return Error(409, "name already taken");
            var clan = new Clan
            {
                Id = m_nextClanId++,
                Category = category,
                Name = (string)body["name"],
                Tag = (string)body["tag"] ?? string.Empty,
                CountryCode = (string)body["countryCode"] ?? string.Empty,
                ApplicationStatus = (string)body["applicationStatus"] ?? "Moderated",
                Created = Now()
            };
            if (body["metadata"] is JsonObject)
                Merge(clan.Metadata, (JsonObject)body["metadata"]);
            clan.Members.Add(new Member { ProfileId = me, Role = "leader", Date = clan.Created });
            foreach (string[] chapter in s_chapterObjectives)
                clan.Progress.Add(new Dictionary<string, int>());
            m_clans[clan.Id] = clan;
            return Ok(ClanJson(clan));
        }

        private static Member FindMember(Clan clan, string profileId) => clan.Members.FirstOrDefault(x => x.ProfileId == profileId);

        private static string RoleOf(Clan clan, string profileId)
        {
            Member member = FindMember(clan, profileId);
            return member != null ? member.Role : string.Empty;
        }

        private static bool IsOfficer(Clan clan, string profileId)
        {
            string role = RoleOf(clan, profileId);
            return role == "leader" || role == "elder";
        }

        private Reply Join(Clan clan, string profileId)
        {
            if (clan.Members.Count >= c_maxMembers)
                return Error(409, "clan full");
            if (m_clans.Values.Any(c => c.Category == clan.Category && FindMember(c, profileId) != null))
                return Error(409, "already in a clan of this category");
            clan.Applications.RemoveAll(e => e.ProfileId == profileId);
            clan.Invitations.RemoveAll(e => e.ProfileId == profileId);
            clan.Members.Add(new Member { ProfileId = profileId, Role = "member", Date = Now() });
            return Ok(ClanJson(clan));
        }

        /// <summary>
        /// An AutoAccepted clan takes the player at once; a Moderated one keeps the application;
        /// a Closed one, or one that banned the player, refuses.
        /// </summary>
        private Reply Apply(Clan clan, string me, string plea)
        {
            if (clan.Bans.Any(e => e.ProfileId == me))
                return Error(403, "banned from this clan");
            if (FindMember(clan, me) != null)
                return Error(409, "already a member");
            if (clan.ApplicationStatus == "AutoAccepted" || clan.Invitations.Any(e => e.ProfileId == me))
                return Join(clan, me);
            if (clan.ApplicationStatus != "Moderated")
                return Error(403, "clan closed");
            clan.Applications.RemoveAll(e => e.ProfileId == me);
            clan.Applications.Add(new Entry { ProfileId = me, By = me, Text = plea ?? string.Empty, Date = Now() });
            return Ok(ClanJson(clan));
        }

        private Reply Invite(Clan clan, string me, string profileId, string message)
        {
            if (!IsOfficer(clan, me))
                return Error(403, "only officers may invite");
            if (string.IsNullOrEmpty(profileId) || FindMember(clan, profileId) != null || clan.Bans.Any(e => e.ProfileId == profileId))
                return Error(409, "cannot invite this profile");
            clan.Invitations.RemoveAll(e => e.ProfileId == profileId);
            clan.Invitations.Add(new Entry { ProfileId = profileId, By = me, Text = message ?? string.Empty, Date = Now() });
            return Ok(ClanJson(clan));
        }

        private Reply Ban(Clan clan, string me, string profileId, string reason)
        {
            if (!IsOfficer(clan, me) || string.IsNullOrEmpty(profileId) || profileId == me || RoleOf(clan, profileId) == "leader"
                || (RoleOf(clan, me) == "elder" && RoleOf(clan, profileId) == "elder"))
            {
                return Error(403, "cannot ban this profile");
            }
            clan.Members.RemoveAll(x => x.ProfileId == profileId);
            clan.Applications.RemoveAll(e => e.ProfileId == profileId);
            clan.Invitations.RemoveAll(e => e.ProfileId == profileId);
            clan.Bans.RemoveAll(e => e.ProfileId == profileId);
            clan.Bans.Add(new Entry { ProfileId = profileId, By = me, Text = reason ?? string.Empty, Date = Now() });
            return Ok(ClanJson(clan));
        }

        /// <summary>
        /// Removes the entry of target from list (unban, reject, cancel), or accepts it (an
        /// accepted invitation or application makes a member). officerOnly: the caller must be
        /// an officer of the clan.
        /// </summary>
        private Reply Answer(Clan clan, string me, string target, List<Entry> list, bool officerOnly, bool accept)
        {
            if (officerOnly && !IsOfficer(clan, me))
                return Error(403, "only officers may do this");
            if (list.RemoveAll(e => e.ProfileId == target) == 0)
                return Error(404, "nothing to answer for this profile");
            return accept ? Join(clan, target) : Ok(ClanJson(clan));
        }

        /// <summary>
        /// Only the leader changes roles; naming a new leader makes the old one an elder.
        /// </summary>
        private Reply SetRole(Clan clan, string me, string target, string role)
        {
            Member member = FindMember(clan, target);
            if (member == null)
                return Error(404, "not a member");
            if (RoleOf(clan, me) != "leader" || target == me || (role != "leader" && role != "elder" && role != "member"))
                return Error(403, "cannot set this role");
            if (role == "leader")
                FindMember(clan, me).Role = "elder";
            member.Role = role;
            return Ok(ClanJson(clan));
        }

        /// <summary>
        /// Leave (target is the caller) or kick (an officer over a lower role). A leader who
        /// leaves hands the clan to the oldest elder or member; the last one out deletes it.
        /// </summary>
        private Reply RemoveMember(Clan clan, string me, string target)
        {
            Member member = FindMember(clan, target);
            if (member == null)
                return Error(404, "not a member");
            if (target != me)
            {
                string mine = RoleOf(clan, me);
                bool outranks = (mine == "leader" && member.Role != "leader") || (mine == "elder" && member.Role == "member");
                if (!outranks)
                    return Error(403, "cannot kick this member");
            }
            clan.Members.Remove(member);
            if (clan.Members.Count == 0)
            {
                m_clans.Remove(clan.Id);
                return Ok(new JsonObject { ["id"] = clan.Id, ["deleted"] = true });
            }
            if (member.Role == "leader")
                (clan.Members.FirstOrDefault(x => x.Role == "elder") ?? clan.Members[0]).Role = "leader";
            return Ok(ClanJson(clan));
        }

        private JsonObject ClanRef(Clan clan) => new JsonObject { ["id"] = clan.Id, ["category"] = clan.Category, ["name"] = clan.Name };

        /// <summary>
        /// An application, invitation or ban as the profile and clan lists show it.
        /// </summary>
        private JsonObject EntryJson(Clan clan, Entry entry, string kind)
        {
            var json = new JsonObject
            {
                ["clanId"] = clan.Id,
                ["profileId"] = entry.ProfileId,
                ["creationDate"] = entry.Date
            };
            if (kind == "applications")
            {
                json["plea"] = entry.Text;
            }
            else if (kind == "invitations")
            {
                json["invitee"] = entry.ProfileId;
                json["inviter"] = entry.By;
                json["message"] = entry.Text;
            }
            else
            {
                json["reason"] = entry.Text;
                json["banDate"] = entry.Date;
                json["bannedBy"] = entry.By;
            }
            return json;
        }

        private JsonArray Entries(Clan clan, List<Entry> list, string kind)
            => new JsonArray(list.Select(e => (JsonNode)EntryJson(clan, e, kind)).ToArray());

        private int RankOf(Clan clan) => Ranked(clan.Category).IndexOf(clan) + 1;

        private List<Clan> Ranked(string category)
            => m_clans.Values.Where(c => c.Category == category).OrderByDescending(c => IntOf(c.Metadata["guild_points"])).ThenBy(c => c.Id).ToList();

        /// <summary>
        /// The clan as the client reads it.
        /// </summary>
        private JsonObject ClanJson(Clan clan)
        {
            Member leader = clan.Members.FirstOrDefault(x => x.Role == "leader");
            var members = clan.Members.Select(x => (JsonNode)new JsonObject { ["profileId"] = x.ProfileId, ["role"] = x.Role, ["joinDate"] = x.Date });
            JsonObject metadata = (JsonObject)clan.Metadata.DeepClone();
            metadata["guild_points"] = IntOf(clan.Metadata["guild_points"]);
            metadata["guild_rank"] = RankOf(clan);
            return new JsonObject
            {
                ["id"] = clan.Id,
                ["category"] = clan.Category,
                ["name"] = clan.Name,
                ["tag"] = clan.Tag,
                ["countryCode"] = clan.CountryCode,
                ["applicationStatus"] = clan.ApplicationStatus,
                ["creationDate"] = clan.Created,
                ["maxMembersCount"] = c_maxMembers,
                ["membersCount"] = clan.Members.Count,
                ["applicationsCount"] = clan.Applications.Count,
                ["invitationsCount"] = clan.Invitations.Count,
                ["bannedMembersCount"] = clan.Bans.Count,
                ["leader"] = new JsonObject { ["profileId"] = leader != null ? leader.ProfileId : null },
                ["members"] = new JsonArray(members.ToArray()),
                ["applications"] = Entries(clan, clan.Applications, "applications"),
                ["invitations"] = Entries(clan, clan.Invitations, "invitations"),
                ["bannedMembers"] = Entries(clan, clan.Bans, "bans"),
                ["metadata"] = metadata,
                ["guild_rank"] = RankOf(clan)
            };
        }

        private JsonObject ClanProfile(string profileId)
        {
            var memberships = new JsonArray();
            var bans = new JsonArray();
            var invitations = new JsonArray();
            var applications = new JsonArray();
            foreach (Clan clan in m_clans.Values.OrderBy(c => c.Id))
            {
                Member member = FindMember(clan, profileId);
                if (member != null)
                {
                    memberships.Add(new JsonObject { ["clan"] = ClanRef(clan), ["role"] = member.Role, ["profileId"] = profileId, ["joinDate"] = member.Date });
                }
                foreach (Entry e in clan.Bans.Where(x => x.ProfileId == profileId))
                    bans.Add(EntryJson(clan, e, "bans"));
                foreach (Entry e in clan.Invitations.Where(x => x.ProfileId == profileId))
                    invitations.Add(EntryJson(clan, e, "invitations"));
                foreach (Entry e in clan.Applications.Where(x => x.ProfileId == profileId))
                    applications.Add(EntryJson(clan, e, "applications"));
            }
            return new JsonObject
            {
                ["profileId"] = profileId,
                ["memberships"] = memberships,
                ["bans"] = bans,
                ["invitations"] = invitations,
                ["applications"] = applications
            };
        }

        /// <summary>
        /// Filters: ids, name ("*" wildcards, any case), tag, countryCode, users (clans holding
        /// any of them), openSeats, applicationStatus. available: open, joinable clans for the
        /// caller's score and level.
        /// </summary>
        private IEnumerable<JsonNode> Search(Call call, string category, string me, bool available)
        {
            List<string> ids = SplitList(call.Q("ids"));
            List<string> users = SplitList(call.Q("users"));
            string name = call.Q("name");
            var pattern = new Regex("^" + Regex.Escape(name ?? "*").Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
            Func<string, string, bool> matches = (query, value) => string.IsNullOrEmpty(call.Q(query)) || call.Q(query) == value;
            int score = IntOr(call.Q("score"), 0);
            int level = IntOr(call.Q("level"), 0);
            return m_clans.Values.Where(c => c.Category == category
                    && (ids.Count == 0 || ids.Contains(Convert.ToString(c.Id)))
                    && pattern.IsMatch(c.Name)
                    && matches("tag", c.Tag) && matches("countryCode", c.CountryCode) && matches("applicationStatus", c.ApplicationStatus)
                    && (users.Count == 0 || c.Members.Any(x => users.Contains(x.ProfileId)))
                    && ((call.Q("openSeats") == null && !available) || c.Members.Count < c_maxMembers)
                    && (!available || (c.ApplicationStatus != "Closed" && FindMember(c, me) == null && !c.Bans.Any(e => e.ProfileId == me)
                        && IntOf(c.Metadata["required_mighty"]) <= score && IntOf(c.Metadata["required_level"]) <= level)))
                .OrderBy(c => c.Id).Select(c => (JsonNode)ClanJson(c)).ToList();
        }

        #endregion

        #region Storage

        private static JsonObject ContentJson(Content content)
        {
            int score = IntOf(content.Document["score"]);
            return new JsonObject
            {
                ["_id"] = content.Id,
                ["id"] = content.Id,
                ["type"] = content.Type,
                ["owner"] = content.Owner,
                ["document"] = content.Document.DeepClone(),
                ["metadata"] = new JsonObject { ["score"] = score },
                ["score"] = score,
                ["creationDate"] = content.Created,
                ["lastModifiedDate"] = content.Modified
            };
        }

        /// <summary>
        /// /entity/{type}[/{id}]. A content's id is its owner's profile id (one per type and
        /// player); only the owner writes it.
        /// </summary>
        private Reply Storage(Call call, string me, string[] rest)
        {
            if (rest.Length < 2 || rest[0] != "entity")
                return Error(404, "unknown path");
            string type = rest[1];
            if (rest.Length == 2)
            {
                if (call.Method == "POST")
                {
                    string key = type + "/" + me;
                    if (m_contents.ContainsKey(key))
                        return Error(409, "content exists");
                    var created = new Content { Id = me, Type = type, Owner = me, Document = call.BodyObject() ?? new JsonObject(), Created = Now() };
                    created.Modified = created.Created;
                    m_contents[key] = created;
                    return Ok(ContentJson(created));
                }
                List<string> owners = SplitList(call.Q("owner"));
                var found = m_contents.Values.Where(c => c.Type == type && (owners.Count == 0 || owners.Contains(c.Owner))).Select(c => (JsonNode)ContentJson(c));
                return Ok(new JsonObject { ["contents"] = new JsonArray(found.ToArray()) });
            }

            Content content;
            if (!m_contents.TryGetValue(type + "/" + rest[2], out content))
                return Error(404, "no such content");
            if (call.Method == "GET")
                return Ok(ContentJson(content));
            if (content.Owner != me)
                return Error(403, "not the owner");
            switch (call.Method)
            {
                case "DELETE":
                    m_contents.Remove(type + "/" + rest[2]);
                    return Ok(new JsonObject { ["_id"] = content.Id, ["deleted"] = true });
                case "PATCH":
                case "PUT":
                    JsonObject body = call.BodyObject() ?? new JsonObject();
                    if (call.Method == "PUT")
                        content.Document = body;
                    else
                        Merge(content.Document, body);
                    content.Modified = Now();
                    return Ok(ContentJson(content));
                default:
                    return Error(405, call.Method + " not allowed");
            }
        }

        #endregion

        #region Mighty

        private Clan GuildOf(string profileId)
            => m_clans.Values.FirstOrDefault(c => c.Category == "mighty_guild" && FindMember(c, profileId) != null);

        private Reply Mighty(Call call, string me, string[] rest)
        {
            string path = string.Join("/", rest);
            if (call.Method == "PUT" && path == "profiles/me/instances")
                return FinishInstance(call, me);
            if (call.Method != "GET" || rest.Length == 0)
                return Error(405, call.Method + " not allowed");
            if (path == "guilds")
                return Ok(PageReply("clans", Search(call, "mighty_guild", me, false), call));
            if (path == "available_guilds")
                return Ok(PageReply("clans", Search(call, "mighty_guild", me, true), call));
            if (path == "ranked_guilds")
            {
                JsonObject reply = PageReply("clans", Ranked("mighty_guild").Select(c => (JsonNode)ClanJson(c)), call);
                Clan own;
                if (m_clans.TryGetValue(IntOr(call.Q("clan_id"), -1), out own))
                    reply["clan_rank"] = RankOf(own);
                return Ok(reply);
            }
            if (rest[0] == "guilds" && rest.Length == 4 && rest[2] == "seasons")
            {
                Clan clan;
                long clanId;
                if (!long.TryParse(rest[1], out clanId) || !m_clans.TryGetValue(clanId, out clan))
                    return Error(404, "no such guild");
                return Ok(SeasonJson(clan));
            }
            if (rest[0] == "profiles" && rest.Length == 3 && rest[2] == "server_profile")
            {
                string profileId = rest[1] == "me" ? me : rest[1];
                Clan guild = GuildOf(profileId);
                Content content;
                m_contents.TryGetValue("user_profile/" + profileId, out content);
                return Ok(new JsonObject
                {
                    ["profileId"] = profileId,
                    ["guild_id"] = guild != null ? guild.Id : -1,
                    ["score"] = content != null ? IntOf(content.Document["score"]) : 0
                });
            }
            return Error(404, "unknown path");
        }

        /// <summary>
        /// Body {"delta":"[{action,target,count}]"} (a string). Each delta adds to the caller's
        /// guild season: to the current chapter's (action, target) amount, or to the war effort
        /// for action "war_effort". A chapter whose objectives are all met gives its guild points
        /// and the next chapter starts.
        /// </summary>
        private Reply FinishInstance(Call call, string me)
        {
            JsonObject body = call.BodyObject();
            JsonArray deltas = body != null && body["delta"] != null ? ParseOrString(body["delta"].ToString()) as JsonArray : null;
            if (deltas == null)
                return Error(400, "delta expected");
            Clan clan = GuildOf(me);
            if (clan == null)
                return Error(409, "not in a guild");
            foreach (JsonNode delta in deltas)
            {
                string action = ((string)delta["action"] ?? string.Empty).ToLowerInvariant();
                string target = ((string)delta["target"] ?? string.Empty).ToLowerInvariant();
                int count = IntOf(delta["count"]);
                if (action == "war_effort")
                {
                    clan.WarEffort += count;
                    continue;
                }
                if (clan.CurrentChapter >= s_chapterObjectives.Length)
                    continue;
                Dictionary<string, int> progress = clan.Progress[clan.CurrentChapter];
                string key = action + "|" + target;
                progress[key] = progress.GetValueOrDefault(key) + count;
                if (s_chapterObjectives[clan.CurrentChapter].All(o => ObjectiveValue(progress, o) >= int.Parse(o.Split('_')[1])))
                {
                    clan.Metadata["guild_points"] = IntOf(clan.Metadata["guild_points"]) + s_chapterPoints[clan.CurrentChapter];
                    clan.CurrentChapter++;
                }
            }
            return Ok(new JsonObject { ["guild_id"] = clan.Id, ["applied"] = deltas.DeepClone(), ["season"] = SeasonJson(clan) });
        }

        private static int ObjectiveValue(Dictionary<string, int> progress, string objective)
        {
            string[] parts = objective.Split('_');
            return progress.GetValueOrDefault(parts[0] + "|" + parts[2]);
        }

        private static string Day(DateTime date) => date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

        private static string Stamp(DateTime date) => date.ToString("yyyyMMddHHmmssffffff", CultureInfo.InvariantCulture);

        /// <summary>
        /// The season as both readers want it: season_info.season_content (per chapter name a
        /// JSON string of {type, params, value}), season_configuration, season_progress and
        /// guild_rank.
        /// </summary>
        private JsonObject SeasonJson(Clan clan)
        {
            var content = new JsonObject();
            var configChapters = new JsonArray();
            var progressChapters = new JsonArray();
            for (int i = 0; i < s_chapterObjectives.Length; i++)
            {
                Dictionary<string, int> progress = i < clan.Progress.Count ? clan.Progress[i] : new Dictionary<string, int>();
                var entries = new JsonArray(progress.Select(p => (JsonNode)new JsonObject
                {
                    ["type"] = p.Key.Split('|')[0],
                    ["params"] = p.Key.Split('|')[1],
                    ["value"] = p.Value
                }).ToArray());
                content["Chapter " + (i + 1)] = entries.ToJsonString();
                configChapters.Add(new JsonObject
                {
                    ["title"] = "Chapter " + (i + 1),
                    ["description"] = string.Join(", ", s_chapterObjectives[i]),
                    ["rewards"] = new JsonObject { ["gp"] = s_chapterPoints[i] },
                    ["is_available"] = i <= clan.CurrentChapter,
                    ["start_date"] = Day(s_seasonStart.AddDays(7 * i)),
                    ["objectives"] = new JsonArray(s_chapterObjectives[i].Select(o => (JsonNode)o).ToArray())
                });
                var objectives = new JsonObject();
                foreach (string objective in s_chapterObjectives[i])
                    objectives[objective] = ObjectiveValue(progress, objective);
                progressChapters.Add(objectives);
            }

            int[] levelAmounts = { 100, 300, 600 };
            string[] elements = { "Fire", "Ice", "Nature" };
            float[] factors = { 1.2f, 1.5f, 2f };
            var warLevels = new JsonArray();
            int level = 0;
            for (int i = 0; i < levelAmounts.Length; i++)
            {
                warLevels.Add(new JsonObject { ["level"] = i + 1, ["amount"] = levelAmounts[i], ["element"] = elements[i], ["gp_factor"] = factors[i], ["quality"] = i + 1 });
                if (clan.WarEffort >= levelAmounts[i])
                    level = i + 1;
            }
            DateTime now = DateTime.Now;
            return new JsonObject
            {
                ["season_info"] = new JsonObject { ["name"] = "current", ["season_content"] = content },
                ["guild_rank"] = new JsonObject { ["guild_rank"] = RankOf(clan), ["guild_points"] = IntOf(clan.Metadata["guild_points"]) },
                ["season_configuration"] = new JsonObject
                {
                    ["id"] = "1",
                    ["title"] = "Season {SeasonId}",
                    ["start_date"] = Day(s_seasonStart),
                    ["end_date"] = Day(s_seasonStart.AddDays(28)),
                    ["chapters"] = configChapters,
                    ["endless_days"] = new JsonArray((JsonNode)Day(DateTime.Today), Day(DateTime.Today.AddDays(7)), Day(DateTime.Today.AddDays(14))),
                    ["war_effort"] = warLevels
                },
                ["season_progress"] = new JsonObject
                {
                    ["current_chapter"] = clan.CurrentChapter,
                    ["chapters"] = progressChapters,
                    ["war_effort"] = new JsonObject
                    {
                        ["amount"] = clan.WarEffort,
                        ["level"] = level,
                        ["gp_factor"] = level > 0 ? factors[level - 1] : 1f,
                        ["state"] = level > 0 ? "InBonusPhase" : "InProgress",
                        ["last_activation"] = Stamp(now),
                        ["bonus_end"] = Stamp(now.AddDays(1)),
                        ["cooldown_end"] = Stamp(now.AddDays(2))
                    }
                }
            };
        }

        #endregion
    }
}
