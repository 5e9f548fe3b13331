// Stand-in for the game's servers (Houston, RendezVous, UbiServices REST): Houston (config, profiles, mail, game sessions, DLC, receipts) and the UbiServices REST sessions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>
        /// A Houston player: one per device (or Google auth code). Public and Private stay null
        /// until the client stores a profile, so game_get finds nothing for a new player.
        /// </summary>
        private class Player
        {
            public string FederatedId;
            public JsonObject Public;
            public JsonObject Private;
            public List<JsonObject> Mailbox = new List<JsonObject>();
        }

        private class Bucket
        {
            public string Type = "log";
            public List<JsonObject> Entries = new List<JsonObject>();
            public JsonObject Data = new JsonObject();
            public int Cas;
        }

        private class GameSession
        {
            public string Id;
            public string Creator;
            public string Allowed;
            public string Created;
            public bool Stopped;
            public Dictionary<string, Bucket> Buckets = new Dictionary<string, Bucket>();
        }

        private Dictionary<string, Player> m_players;
        private Dictionary<string, string> m_tokens;
        private Dictionary<string, GameSession> m_sessions;
        private Dictionary<string, string> m_ubiPasswords;
        private HashSet<string> m_validatedOrders;
        private int m_nextMessageId;
        // The DLC packages, given at the start and kept by Reset: "product/game_version" -> its
        // package version, and each file by its path under /dlc/.
        private readonly Dictionary<string, string> m_dlcVersions = new Dictionary<string, string>();
        private readonly Dictionary<string, byte[]> m_dlcFiles = new Dictionary<string, byte[]>();

        private void ResetHouston()
        {
            m_players = new Dictionary<string, Player>();
            m_tokens = new Dictionary<string, string>();
            m_sessions = new Dictionary<string, GameSession>();
            m_ubiPasswords = new Dictionary<string, string>();
            m_validatedOrders = new HashSet<string>();
            m_nextMessageId = 1;
        }

        /// <summary>
        /// GET /?product&amp;portal&amp;version: every URL points back at this server.
        /// </summary>
        private Reply HoustonConfig(Call call)
        {
            if (call.Method != "GET" || string.IsNullOrEmpty(call.Q("product")))
                return Error(400, "product expected");
            string houston = BaseUrl + "/houston/";
            var config = new JsonObject();
            foreach (string name in new[] { "ads_config", "amazon_receipt_validation", "apple_receipt_validation", "dlc_check", "dynamic_download",
                "flurry_reward_check", "game_session", "google_receipt_validation", "houston_leaderboard", "ingame_dynamic_store",
                "ingame_dynamic_store_refresh_rat", "microsoft_receipt_validation", "msdk_ingame_dynamic_store", "tapjoy_reward_check",
                "trialpay_reward_check", "user_profile" })
            {
                config[name] = houston + name;
            }
            config["use_magnet_1_0"] = "1";
            config["use_magnet_2_0"] = "1";
            config["show_blood"] = "1";
            config["environment"] = "UAT";
            return Ok(config);
        }

        private Reply Houston(Call call)
        {
            switch (call.Seg(1))
            {
                case "user_profile":
                    return UserProfile(call);
                case "game_session":
                    return GameSessionCall(call);
                case "dlc_check":
                    return DlcCheck(call);
                case "google_receipt_validation":
                    return ValidateReceipt(call);
                default:
                    return Error(404, "unknown path /" + string.Join("/", call.Path));
            }
        }

        private Player PlayerOfToken(Call call)
        {
            string token = call.Q("ubimobi_access_token") ?? call.Q("token");
            string federatedId;
            if (token == null || !m_tokens.TryGetValue(token, out federatedId))
                return null;
            return m_players[federatedId];
        }

        private JsonObject Register(string key)
        {
            string federatedId = "fed-" + HashGuid(key).Replace("-", string.Empty).Substring(0, 20);
            if (!m_players.ContainsKey(federatedId))
            {
                m_players[federatedId] = new Player { FederatedId = federatedId };
            }
            string token = Guid.NewGuid().ToString("N");
            m_tokens[token] = federatedId;
            return new JsonObject { ["device"] = new JsonObject { ["federated_id"] = federatedId, ["ubimobi_access_token"] = token } };
        }

        private JsonObject ProfileJson(Player player, bool withPrivate)
        {
            var json = new JsonObject { ["federated_id"] = player.FederatedId, ["public"] = Clone(player.Public) ?? new JsonObject() };
            if (withPrivate)
                json["private"] = Clone(player.Private) ?? new JsonObject();
            return json;
        }

        private Reply UserProfile(Call call)
        {
            string action = call.Q("action");
            if (action == "register")
                return string.IsNullOrEmpty(call.Q("deviceuid")) ? Error(400, "deviceuid expected") : Ok(Register("device:" + call.Q("deviceuid")));
            if (action == "gp_auth")
                return string.IsNullOrEmpty(call.Q("authtoken")) ? Error(400, "authtoken expected") : Ok(Register("google:" + call.Q("authtoken")));

            Player me = PlayerOfToken(call);
            if (me == null)
                return Error(401, "unknown access token");
            switch (action)
            {
                case "game_get":
                {
                    var result = new JsonArray();
                    List<string> ids = call.Q("federated_id") != null ? SplitList(call.Q("federated_id")) : new List<string> { me.FederatedId };
                    foreach (string id in ids)
                    {
                        Player player;
                        if (m_players.TryGetValue(id, out player) && (player.Public != null || player.Private != null))
                            result.Add(ProfileJson(player, player == me));
                    }
                    return Ok(result);
                }
                case "game_set":
                {
                    JsonObject data = ParseObject(call.Q("data") ?? string.Empty);
                    if (data == null)
                        return Error(400, "data must be a JSON object");
                    string part = call.Q("public");
                    if (part == "1" || part == "0")
                    {
                        // A part is merged key by key, so a partial write keeps the other keys.
                        JsonObject target = part == "1" ? (me.Public ??= new JsonObject()) : (me.Private ??= new JsonObject());
                        Merge(target, data);
                    }
                    else
                    {
                        // A full write replaces both parts.
                        me.Public = Clone(data["public"]) as JsonObject ?? new JsonObject();
                        me.Private = Clone(data["private"]) as JsonObject ?? new JsonObject();
                    }
                    return Ok(ProfileJson(me, true));
                }
                case "get_messagebox":
                {
                    var headers = new JsonArray();
                    foreach (JsonObject message in me.Mailbox)
                    {
                        JsonObject header = (JsonObject)message.DeepClone();
                        header.Remove("message");
                        headers.Add(header);
                    }
                    return Ok(headers);
                }
                case "read_message":
                {
                    JsonObject message = me.Mailbox.FirstOrDefault(m => (string)m["message_id"] == call.Q("messageid"));
                    if (message == null)
                        return Error(404, "no such message");
                    message["status"] = "read";
                    JsonObject reply = (JsonObject)message.DeepClone();
                    reply["message"] = ParseOrString((string)message["message"]);
                    return Ok(reply);
                }
                case "delete_message":
                {
                    int removed = me.Mailbox.RemoveAll(m => (string)m["message_id"] == call.Q("messageid"));
                    return removed == 0 ? Error(404, "no such message") : Ok(new JsonObject { ["message_id"] = call.Q("messageid"), ["deleted"] = true });
                }
                case "send_message":
                {
                    var sent = new JsonArray();
                    foreach (string id in SplitList(call.Q("destinations")))
                    {
                        Player player;
                        if (!m_players.TryGetValue(id, out player))
                            continue;
                        string messageId = Convert.ToString(m_nextMessageId++);
                        player.Mailbox.Add(new JsonObject
                        {
                            ["message_id"] = messageId,
                            ["from"] = me.FederatedId,
                            ["title"] = call.Q("title") ?? string.Empty,
                            ["date"] = Now(),
                            ["status"] = "unread",
                            ["expiry"] = call.Q("expiry ") ?? call.Q("expiry"),
                            ["autodestruct"] = call.Q("autodestruct"),
                            ["message"] = call.Q("message") ?? string.Empty
                        });
                        sent.Add(messageId);
                    }
                    return sent.Count == 0 ? Error(404, "no known destination") : Ok(new JsonObject { ["message_ids"] = sent });
                }
                default:
                    return Error(400, "unknown action " + action);
            }
        }

        private JsonObject SessionJson(GameSession session)
        {
            return new JsonObject
            {
                ["game_session_id"] = session.Id,
                ["creator"] = session.Creator,
                ["allowed"] = session.Allowed,
                ["creation_date"] = session.Created,
                ["status"] = session.Stopped ? "stopped" : "running",
                ["buckets"] = new JsonArray(session.Buckets.Keys.Select(k => (JsonNode)k).ToArray())
            };
        }

        private Reply GameSessionCall(Call call)
        {
            Player me = PlayerOfToken(call);
            if (me == null)
                return Error(401, "unknown access token");
            string action = call.Q("action");
            if (action == "start")
            {
                var created = new GameSession { Id = Guid.NewGuid().ToString("N"), Creator = me.FederatedId, Allowed = call.Q("allowed"), Created = Now() };
                m_sessions[created.Id] = created;
                return Ok(SessionJson(created));
            }
            if (action == "matchmaking")
            {
                var running = m_sessions.Values.Where(s => !s.Stopped).Select(s => (JsonNode)SessionJson(s)).ToArray();
                return Ok(new JsonObject { ["game_sessions"] = new JsonArray(running) });
            }

            GameSession session;
            if (call.Q("game_session_id") == null || !m_sessions.TryGetValue(call.Q("game_session_id"), out session))
                return Error(404, "no such game session");
            if (action == "stop")
            {
                session.Stopped = true;
                return Ok(SessionJson(session));
            }
            if (session.Stopped)
                return Error(410, "game session stopped");

            string name = call.Q("bucket");
            if (string.IsNullOrEmpty(name))
                return Error(400, "bucket expected");
            Bucket bucket;
            if (!session.Buckets.TryGetValue(name, out bucket))
            {
                if (action == "get")
                {
                    return call.Q("cas") != null ? new Reply(200, new JsonObject()) { Empty = true } : new Reply(200, new JsonArray()) { Empty = true };
                }
                // Writing to a bucket never created makes a log bucket.
                bucket = session.Buckets[name] = new Bucket { Type = call.Q("type") == "object" ? "object" : "log" };
            }

            JsonNode data = ParseOrString(call.Q("data"));
            switch (action)
            {
                case "bucket_create":
                    return Ok(new JsonObject { ["game_session_id"] = session.Id, ["bucket"] = name, ["type"] = bucket.Type });
                case "set":
                    if (data == null)
                        return Error(400, "data expected");
                    if (bucket.Type == "object")
                    {
                        if (data is JsonObject)
                            Merge(bucket.Data, (JsonObject)data);
                        bucket.Cas++;
                        return Ok(new JsonObject { ["bucket"] = name, ["cas"] = Convert.ToString(bucket.Cas) });
                    }
                    bucket.Entries.Add(new JsonObject { ["index"] = bucket.Entries.Count, ["date"] = Now(), ["federated_id"] = me.FederatedId, ["data"] = data });
                    return Ok(new JsonObject { ["bucket"] = name, ["index"] = bucket.Entries.Count - 1 });
                case "reset":
                    bucket.Entries.Clear();
                    bucket.Data = data as JsonObject ?? new JsonObject();
                    if (bucket.Type == "log" && data is JsonArray)
                    {
                        foreach (JsonNode entry in (JsonArray)data)
                        {
                            bucket.Entries.Add(new JsonObject { ["index"] = bucket.Entries.Count, ["date"] = Now(), ["federated_id"] = me.FederatedId, ["data"] = Clone(entry) });
                        }
                    }
                    bucket.Cas++;
                    return Ok(new JsonObject { ["bucket"] = name, ["cas"] = Convert.ToString(bucket.Cas) });
                case "get":
                    if (bucket.Type == "object")
                    {
                        JsonObject current = (JsonObject)bucket.Data.DeepClone();
                        current["cas"] = Convert.ToString(bucket.Cas);
                        return new Reply(200, current) { Empty = call.Q("cas") == Convert.ToString(bucket.Cas) };
                    }
                    // A log read starts after the entries the caller already holds ("end").
                    int end = Math.Max(0, IntOr(call.Q("end"), 0));
                    var entries = bucket.Entries.Skip(end).Select(e => Clone(e)).ToArray();
                    return new Reply(200, new JsonArray(entries)) { Empty = entries.Length == 0 };
                default:
                    return Error(400, "unknown action " + action);
            }
        }

        /// <summary>
        /// Reads the DLC packages of a folder laid out as
        /// &lt;product&gt;/&lt;game_version&gt;/&lt;package_version&gt;/&lt;files&gt;, e.g.
        /// welrolor/1.0/1.2.0/Android/environment_dlc. Of several package versions for one game
        /// version, the last in name order is the current one.
        /// </summary>
        private void LoadDlc(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                string[] parts = Path.GetRelativePath(folder, file).Split(Path.DirectorySeparatorChar);
                if (parts.Length < 4)
                    continue;
                string key = parts[0] + "/" + parts[1];
                string current;
                if (!m_dlcVersions.TryGetValue(key, out current) || string.CompareOrdinal(parts[2], current) > 0)
                    m_dlcVersions[key] = parts[2];
                m_dlcFiles[string.Join("/", parts)] = File.ReadAllBytes(file);
            }
        }

        /// <summary>
        /// GET ?product&amp;game_version: the current package of that product and game version,
        /// and the address its files are served under.
        /// </summary>
        private Reply DlcCheck(Call call)
        {
            string key = call.Q("product") + "/" + call.Q("game_version");
            string version;
            if (!m_dlcVersions.TryGetValue(key, out version))
                return Error(404, "no DLC package for " + key);
            return Ok(new JsonObject { ["package_version"] = version, ["base_url"] = BaseUrl + "/dlc/" + key + "/" + version + "/", ["manifest"] = string.Empty });
        }

        /// <summary>
        /// GET /dlc/&lt;product&gt;/&lt;game_version&gt;/&lt;package_version&gt;/&lt;file&gt;: the file's bytes.
        /// </summary>
        private Reply DlcFile(Call call)
        {
            byte[] data;
            if (call.Method != "GET" || !m_dlcFiles.TryGetValue(string.Join("/", call.Path.Skip(1)), out data))
                return Error(404, "unknown path /" + string.Join("/", call.Path));
            return new Reply(200, null) { Data = data };
        }

        /// <summary>
        /// A form body whose receipt is the store's JSON, not escaped, so it is cut out between
        /// "receipt=" and "&amp;deviceid". A receipt without order and product ids is rejected
        /// ("-9"), and so is an order already validated once ("-17").
        /// </summary>
        private Reply ValidateReceipt(Call call)
        {
            Match match = Regex.Match(call.Body, "(?:^|&)receipt=(.*)&deviceid", RegexOptions.Singleline);
            JsonObject json = match.Success ? ParseObject(match.Groups[1].Value) : null;
            string orderId = json != null ? (string)json["orderId"] : null;
            string productId = json != null ? (string)json["productId"] : null;
            if (string.IsNullOrEmpty(orderId) || string.IsNullOrEmpty(productId))
            {
                return Ok(new JsonObject { ["code"] = "-9", ["message"] = "invalid receipt" });
            }
            if (!m_validatedOrders.Add(orderId))
            {
                return Ok(new JsonObject { ["code"] = "-17", ["message"] = "receipt already used", ["orderId"] = orderId, ["productId"] = productId });
            }
            return Ok(new JsonObject { ["code"] = "0", ["orderId"] = orderId, ["productId"] = productId });
        }

        #region UbiServices REST

        /// <summary>
        /// POST /v1|v2/profiles/sessions. The Authorization header names the account: "Basic
        /// base64(mail:password)" (the first login sets the password, later ones must match),
        /// "googlegames t=..." or "ubimobile_v1 t=...". The ticket has the layout the client's
        /// LoginWithTicket and this server's RendezVous read.
        /// </summary>
        private Reply UbiSession(Call call)
        {
            string authorization;
            if (!call.Headers.TryGetValue("Authorization", out authorization) || !call.Headers.ContainsKey("Ubi-AppId"))
                return Error(401, "Authorization and Ubi-AppId expected");
            string[] parts = authorization.Trim().Split(' ', 2, StringSplitOptions.TrimEntries);
            string scheme = parts[0];
            string credential = parts.Length > 1 ? parts[1] : string.Empty;
            credential = credential.StartsWith("t=") ? credential.Substring(2) : credential;
            string key;
            string name;
            if (scheme == "Basic")
            {
                string pair = string.Empty;
                try
                {
                    pair = Encoding.UTF8.GetString(Convert.FromBase64String(credential));
                }
                catch (FormatException)
                {
                }
                int colon = pair.IndexOf(':');
                name = colon > 0 ? pair.Substring(0, colon) : null;
                key = "mail:" + (name ?? string.Empty).ToLowerInvariant();
                string password;
                if (name == null || (m_ubiPasswords.TryGetValue(key, out password) && password != pair.Substring(colon + 1)))
                    return Error(401, "wrong mail or password");
                m_ubiPasswords[key] = pair.Substring(colon + 1);
            }
            else if ((scheme == "googlegames" || scheme == "ubimobile_v1") && credential.Length > 0)
            {
                key = scheme + ":" + credential;
                name = "player" + HashGuid(key).Substring(0, 6);
            }
            else
                return Error(401, "unknown authorization scheme");

            string profileId = HashGuid("pid:" + key);
            string userId = HashGuid("uid:" + key);
            string platform = scheme == "googlegames" ? "googlegames" : "uplay";
            return Ok(new JsonObject
            {
                ["token"] = Guid.NewGuid().ToString("N"),
                ["ticket"] = MakeTicket(profileId, userId, platform),
                ["expiration"] = DateTime.UtcNow.AddHours(3).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                ["platformType"] = platform,
                ["profileId"] = profileId,
                ["userId"] = userId,
                ["username"] = name,
                ["spaceId"] = HashGuid("space:welrolor"),
                ["environment"] = "UAT",
                ["hasAcceptedLegalOptins"] = "true",
                ["accountIssues"] = string.Empty,
                ["sessionId"] = Guid.NewGuid().ToString(),
                ["clientIp"] = "127.0.0.1",
                ["serverTime"] = Now(),
                ["nameOnPlatform"] = name,
                ["rememberMeTicket"] = string.Empty,
                ["twoFactorAuthenticationTicket"] = string.Empty,
                ["initializeUser"] = false
            });
        }

        /// <summary>
        /// A 41-character header, base64 JSON {environment, platform, pid, uid}, a 44-character
        /// signature.
        /// </summary>
        public static string MakeTicket(string profileId, string userId, string platform)
        {
            var session = new JsonObject { ["environment"] = "UAT", ["platform"] = platform, ["pid"] = profileId, ["uid"] = userId };
            string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(session.ToJsonString()));
            return "ticket".PadRight(41, '.') + payload + "signature".PadRight(44, '.');
        }

        /// <summary>
        /// The profile id in "ubi_v1 t=&lt;ticket&gt;", or null.
        /// </summary>
        private static string ProfileOfTicket(Call call)
        {
            string authorization;
            if (!call.Headers.TryGetValue("Authorization", out authorization))
                return null;
            int start = authorization.IndexOf("t=");
            if (!authorization.StartsWith("ubi_v1") || start < 0)
                return null;
            string ticket = authorization.Substring(start + 2).Trim();
            if (ticket.Length <= 85)
                return null;
            try
            {
                JsonObject session = ParseObject(Encoding.UTF8.GetString(Convert.FromBase64String(ticket.Substring(41, ticket.Length - 85))));
                string profileId = session != null ? (string)session["pid"] : null;
                return string.IsNullOrEmpty(profileId) ? null : profileId;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        #endregion
    }
}
