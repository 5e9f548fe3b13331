/*
 * Builds REST calls for clan management, stored game-content entities and guild, season and
 * instance queries. Each public method puts together a path plus either a JSON body or a
 * URL-encoded query, then hands it to SendSandboxRequest. SendSandboxRequest checks that the
 * shared REST service singleton has a game configuration and adds the application id and ticket
 * authorization headers. It then passes the path through ConvertToSandboxUrl and sends an
 * HttpRequestResult, which is returned as the awaited value. The URL prefix and path rewriting
 * come from m_sandboxUrl and m_removeRestVersion, which Init, SetLocalSandbox or
 * SetRemoteSandboxUrl must set before any request is sent.
 */
using Rendavio.Online.RendezVous.Http;
using Rendavio.Online.UbiServices.Rest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SimpleJSON;
using Rendavio.Online;
using UnityEngine;

namespace Rendavio.Online.RendezVous
{
    /// <summary>
    /// Singleton facade whose request methods share one piece of mutable state: the sandbox prefix
    /// and its path-rewrite flag. Switching sandboxes therefore changes the address of every later
    /// call, including calls from other callers.
    /// </summary>
    public sealed class RendezVousService : ManualSingleton<RendezVousService>, ILogger
    {
        /// <summary>
        /// Prefix pattern put in front of every request path. It may hold {env}, {spaceId} and
        /// {friendlyName} placeholders, which ConvertToSandboxUrl fills in on each request.
        /// </summary>
        string m_sandboxUrl;
        /// <summary>
        /// When true, ConvertToSandboxUrl strips the leading "/public" and a single-digit version
        /// segment from the path before appending it to the prefix.
        /// </summary>
        bool m_removeRestVersion;

        /// <summary>
        /// POSTs the clan fields as a JSON body to the category's clan collection and parses the
        /// reply as ClanInfo. applicationStatus and metadata default to null but are still placed
        /// in the dictionary, so how an absent value is sent depends on Helper.JSONEncode.
        /// </summary>
        public AsyncValue<ClanInfo> CreateClan(string category,
                                               string name,
                                               string tag,
                                               string countryCode,
                                               string applicationStatus = null,
                                               MetaDataCollection metadata = null)
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "name", name },
                { "tag", tag },
                { "countryCode", countryCode },
                { "metadata", Helper.DictOrNull( metadata ) },
                { "applicationStatus", applicationStatus }
            };
            var body = Helper.JSONEncode( requestParameters );
            return SendSandboxRequest<ClanInfo>( "POST", "/public/clans/v1/clans/" + category, null, body );
        }

        /// <summary>
        /// Sends profileIds in the URL-encoded query of a GET with an empty body. How the list is
        /// rendered in the query is up to Helper.URLEncode.
        /// </summary>
        public Async GetPlayerProfiles( string category, List<string> profileIds )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "profileIds", profileIds },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest( "GET", "/public/clans/v1/clans/" + category + "/profiles", null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// A null profileId becomes "me", so the request targets the caller's own profile. For
        /// example, category "c" gives "/public/clans/v1/clans/c/profiles/me".
        /// </summary>
        public AsyncValue<ClanProfile> GetPlayerClanProfile( string category, string profileId )
        {
            if( profileId == null )
            {
                profileId = "me";
            }
            return SendSandboxRequest<ClanProfile>( "GET", "/public/clans/v1/clans/" + category + "/profiles/" + profileId, null, string.Empty );
        }

        /// <summary>
        /// Defaults profileId to "me" like GetPlayerClanProfile. offset and limit are checked by
        /// Helper.NullIfEqual against the same defaults as the signature, 0 and 50, so only the
        /// values a caller changes stand apart from the defaults.
        /// </summary>
        public Async GetGetPlayerMemberships( string category, string profileId, int offset = 0, int limit = 50 )
        {
            if( profileId == null )
            {
                profileId = "me";
            }
            var requestParameters = new Dictionary<string, object>()
            {
                { "offset", Helper.NullIfEqual( offset, 0 ) },
                { "limit", Helper.NullIfEqual( limit, 50 ) },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest( "GET", "/public/clans/v1/clans/" + category + "/profiles/" + profileId + "/memberships", null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// Same shape and defaults as GetGetPlayerMemberships, with the path ending in
        /// /invitations.
        /// </summary>
        public Async GetGetPlayerInvitations( string category, string profileId, int offset = 0, int limit = 50 )
        {
            if( profileId == null )
            {
                profileId = "me";
            }
            var requestParameters = new Dictionary<string, object>()
            {
                { "offset", Helper.NullIfEqual( offset, 0 ) },
                { "limit", Helper.NullIfEqual( limit, 50 ) },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest( "GET", "/public/clans/v1/clans/" + category + "/profiles/" + profileId + "/invitations", null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// Same shape and defaults as GetGetPlayerMemberships, with the path ending in /bans.
        /// </summary>
        public Async GetGetPlayerBans( string category, string profileId, int offset = 0, int limit = 50 )
        {
            if( profileId == null )
            {
                profileId = "me";
            }
            var requestParameters = new Dictionary<string, object>()
            {
                { "offset", Helper.NullIfEqual( offset, 0 ) },
                { "limit", Helper.NullIfEqual( limit, 50 ) },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest( "GET", "/public/clans/v1/clans/" + category + "/profiles/" + profileId + "/bans", null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// Same shape and defaults as GetGetPlayerMemberships, with the path ending in
        /// /applications.
        /// </summary>
        public Async GetGetPlayerApplications( string category, string profileId, int offset = 0, int limit = 50 )
        {
            if( profileId == null )
            {
                profileId = "me";
            }
            var requestParameters = new Dictionary<string, object>()
            {
                { "offset", Helper.NullIfEqual( offset, 0 ) },
                { "limit", Helper.NullIfEqual( limit, 50 ) },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest( "GET", "/public/clans/v1/clans/" + category + "/profiles/" + profileId + "/applications", null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// clanId is concatenated as its decimal text, so clan 42 in category "c" becomes DELETE
        /// "/public/clans/v1/clans/c/42".
        /// </summary>
        public Async DeleteClan( string category, long clanId )
        {
            return SendSandboxRequest( "DELETE", "/public/clans/v1/clans/" + category + "/" + clanId, null, string.Empty );
        }

        /// <summary>
        /// The query keys differ from the parameter names: cland_ids is sent as "ids" and members
        /// as "users". members, cland_ids and openSeats are passed to Helper.URLEncode untouched,
        /// while offset and limit are compared to 0 and 50 as in the other list calls.
        /// </summary>
        public Async SearchClans( string category,
                                  string name,
                                  string tag,
                                  string countryCode,
                                  object members,
                                  object cland_ids,
                                  object openSeats,
                                  string application_status = null,
                                  int offset = 0,
                                  int limit = 50 )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "ids", cland_ids },
                { "offset", Helper.NullIfEqual( offset, 0 ) },
                { "limit", Helper.NullIfEqual( limit, 50 ) },
                { "name", name },
                { "tag", tag },
                { "countryCode", countryCode },
                { "users", members },
                { "openSeats", openSeats },
                { "applicationStatus", application_status },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest( "GET", "/public/clans/v1/clans/" + category, null, string.Empty, urlEncoded );
        }

        /// <param name="fields">make it null <code>fields = null;</code> or create list of objects <code>fields = new List<object>() { "id", "name" };</code></param>
        public AsyncValue<ClanInfo> GetClan( string category, long clanId, object fields = null )
        {
            // fields goes through Helper.FieldsOrNull before encoding, so the caller can pass null
            // or a list of field names as the doc comment shows.
            var requestParameters = new Dictionary<string, object>()
            {
                { "fields", Helper.FieldsOrNull( fields ) },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest<ClanInfo>( "GET", "/public/clans/v1/clans/" + category + "/" + clanId, null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// Uses the same body keys as CreateClan, but with PUT on the single clan path.
        /// applicationStatus has no default here, and the reply is kept as a raw JSONNode rather
        /// than parsed into ClanInfo.
        /// </summary>
        public AsyncValue<JSONNode> UpdateClan( string category,
                                 long clanId,
                                 string name,
                                 string tag,
                                 string countryCode,
                                 string applicationStatus,
                                 MetaDataCollection metadata = null )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "name", name },
                { "tag", tag },
                { "countryCode", countryCode },
                { "metadata", Helper.DictOrNull( metadata ) },
                { "applicationStatus", applicationStatus }
            };
            var body = Helper.JSONEncode( requestParameters );
            return SendSandboxRequest<JSONNode>( "PUT", "/public/clans/v1/clans/" + category + "/" + clanId, null, body );
        }

        /// <summary>
        /// plea defaults to an empty string, not null, so the body always carries a "plea" key.
        /// </summary>
        public Async Apply( string category,
                            long clanId,
                            string plea = "" )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "plea", plea },
            };
            var body = Helper.JSONEncode( requestParameters );
            return SendSandboxRequest( "POST", "/public/clans/v1/clans/" + category + "/" + clanId + "/applications", null, body );
        }

        /// <summary>
        /// role is compared to "all" by Helper.NullIfEqual, alongside the usual offset 0 and limit
        /// 50 defaults. The members reply is parsed as a JSONClass object.
        /// </summary>
        public AsyncValue<JSONClass> GetClanMembers( string category,
                                  long clanId,
                                  string role = "all",
                                  int offset = 0,
                                  int limit = 50 )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "role", Helper.NullIfEqual( role, "all" ) },
                { "offset", Helper.NullIfEqual( offset, 0 ) },
                { "limit", Helper.NullIfEqual( limit, 50 ) },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest<JSONClass>( "GET", "/public/clans/v1/clans/" + category + "/" + clanId + "/members", null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// Same query rules as GetClanMembers, on the clan's /applications path, returning an
        /// untyped Async.
        /// </summary>
        public Async GetClanApplications( string category,
                                  long clanId,
                                  string role = "all",
                                  int offset = 0,
                                  int limit = 50 )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "role", Helper.NullIfEqual( role, "all" ) },
                { "offset", Helper.NullIfEqual( offset, 0 ) },
                { "limit", Helper.NullIfEqual( limit, 50 ) },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest( "GET", "/public/clans/v1/clans/" + category + "/" + clanId + "/applications", null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// Same query rules as GetClanMembers, on the clan's /bans path.
        /// </summary>
        public Async GetClanBans( string category,
                                  long clanId,
                                  string role = "all",
                                  int offset = 0,
                                  int limit = 50 )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "role", Helper.NullIfEqual( role, "all" ) },
                { "offset", Helper.NullIfEqual( offset, 0 ) },
                { "limit", Helper.NullIfEqual( limit, 50 ) },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest( "GET", "/public/clans/v1/clans/" + category + "/" + clanId + "/bans", null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// Same query rules as GetClanMembers, on the clan's /invitations path.
        /// </summary>
        public Async GetClanInvitations( string category,
                                  long clanId,
                                  string role = "all",
                                  int offset = 0,
                                  int limit = 50 )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "role", Helper.NullIfEqual( role, "all" ) },
                { "offset", Helper.NullIfEqual( offset, 0 ) },
                { "limit", Helper.NullIfEqual( limit, 50 ) },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest( "GET", "/public/clans/v1/clans/" + category + "/" + clanId + "/invitations", null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// Uses the same DELETE path as KickPlayer but with an empty body. profileId is not
        /// defaulted to "me", and a null concatenates as an empty string, leaving the path ending
        /// in "/profiles/".
        /// </summary>
        public Async LeaveClan( string category, long clanId, string profileId )
        {
            return SendSandboxRequest( "DELETE", "/public/clans/v1/clans/" + category + "/" + clanId + "/members/profiles/" + profileId, null, string.Empty );
        }

        /// <summary>
        /// DELETE carrying a JSON body with the reason. This is the only difference from
        /// LeaveClan's request.
        /// </summary>
        public Async KickPlayer( string category, long clanId, string profileId, string reason = "" )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "reason", reason },
            };
            var body = Helper.JSONEncode( requestParameters );
            return SendSandboxRequest( "DELETE", "/public/clans/v1/clans/" + category + "/" + clanId + "/members/profiles/" + profileId, null, body );
        }

        /// <summary>
        /// Unlike UnbanPlayer, the banned profile goes in the JSON body next to the reason, and the
        /// request POSTs to the clan's /bans collection.
        /// </summary>
        public Async BanPlayer( string category, long clanId, string profileId, string reason = "" )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "reason", reason },
                { "profileId", profileId },
            };
            var body = Helper.JSONEncode( requestParameters );
            return SendSandboxRequest( "POST", "/public/clans/v1/clans/" + category + "/" + clanId + "/bans", null, body );
        }

        /// <summary>
        /// Removes a ban by putting the profile in the path.
        /// </summary>
        public Async UnbanPlayer( string category, long clanId, string profileId )
        {
            return SendSandboxRequest( "DELETE", "/public/clans/v1/clans/" + category + "/" + clanId + "/bans/profiles/" + profileId, null, string.Empty );
        }

        /// <summary>
        /// POSTs the target profile and message as a JSON body to the clan's invitations
        /// collection.
        /// </summary>
        public Async Invite( string category, long clanId, string profileId, string message )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "profileId", profileId },
                { "message", message },
            };
            var body = Helper.JSONEncode( requestParameters );
            return SendSandboxRequest( "POST", "/public/clans/v1/clans/" + category + "/" + clanId + "/invitations", null, body );
        }

        /// <summary>
        /// The profile is always "me", so only the calling player can accept. Accepting is a PUT on
        /// the same path that RejectInvitation DELETEs.
        /// </summary>
        public Async AcceptInvitation( string category, long clanId )
        {
            var profileId = "me";
            return SendSandboxRequest( "PUT", "/public/clans/v1/clans/" + category + "/" + clanId + "/invitations/profiles/" + profileId, null, string.Empty );
        }

        /// <summary>
        /// Same path as AcceptInvitation with DELETE.
        /// </summary>
        public Async RejectInvitation( string category, long clanId )
        {
            var profileId = "me";
            return SendSandboxRequest( "DELETE", "/public/clans/v1/clans/" + category + "/" + clanId + "/invitations/profiles/" + profileId, null, string.Empty );
        }

        /// <summary>
        /// Same DELETE path as RejectInvitation, but with an explicit profile. Passing "me" sends
        /// exactly the request RejectInvitation sends.
        /// </summary>
        public Async CancelInvitation( string category, long clanId, string profileId )
        {
            return SendSandboxRequest( "DELETE", "/public/clans/v1/clans/" + category + "/" + clanId + "/invitations/profiles/" + profileId, null, string.Empty );
        }

        /// <summary>
        /// PUT accepts and RejectApplication's DELETE on the same path refuses, with the profile
        /// given by the caller.
        /// </summary>
        public Async AcceptApplication( string category, long clanId, string profileId )
        {
            return SendSandboxRequest( "PUT", "/public/clans/v1/clans/" + category + "/" + clanId + "/applications/profiles/" + profileId, null, string.Empty );
        }

        public Async RejectApplication( string category, long clanId, string profileId )
        {
            return SendSandboxRequest( "DELETE", "/public/clans/v1/clans/" + category + "/" + clanId + "/applications/profiles/" + profileId, null, string.Empty );
        }

        /// <summary>
        /// Fixed "me" profile, so this withdraws the caller's own application. It is the same
        /// request as RejectApplication with profileId "me".
        /// </summary>
        public Async CancelApplication( string category, long clanId )
        {
            var profileId = "me";
            return SendSandboxRequest( "DELETE", "/public/clans/v1/clans/" + category + "/" + clanId + "/applications/profiles/" + profileId, null, string.Empty );
        }

        /// <summary>
        /// PUTs the new role as a JSON body on the member's path.
        /// </summary>
        public Async UpdateRole( string category, long clanId, string profileId, string role )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "role", role },
            };
            var body = Helper.JSONEncode( requestParameters );
            return SendSandboxRequest( "PUT", "/public/clans/v1/clans/" + category + "/" + clanId + "/members/profiles/" + profileId, null, body );
        }

        /// <summary>
        /// Only the metadata becomes the body: it passes through Helper.DictOrNull and is then
        /// JSON-encoded, and the result is POSTed to the collection for content_type.
        /// </summary>
        public AsyncValue<JSONNode> CreateContent( string content_type, MetaDataCollection metadata, string files, string time_to_live )
        {
            var data = Helper.DictOrNull( metadata );
            var body = Helper.JSONEncode( data );
            return SendSandboxRequest<JSONNode>( "POST", "/public/gameinfo_storage/v1/gameinfo_storage/entity/" + content_type, null, body );
        }

        public AsyncValue<JSONNode> DeleteContent( string content_type, string content_id )
        {
            return SendSandboxRequest<JSONNode>( "DELETE", "/public/gameinfo_storage/v1/gameinfo_storage/entity/" + content_type + "/" + content_id, null, string.Empty );
        }

        /// <summary>
        /// The type argument K lets the caller choose what the reply is parsed into, while the path
        /// is built the same way as in DeleteContent.
        /// </summary>
        public AsyncValue<K> GetContent<K>( string content_type, string content_id )
        {
            return SendSandboxRequest<K>( "GET", "/public/gameinfo_storage/v1/gameinfo_storage/entity/" + content_type + "/" + content_id, null, string.Empty );
        }

        /// <summary>
        /// owner and tags go into the query of a GET on the content_type collection and default to
        /// null.
        /// </summary>
        public AsyncValue<JSONNode> ListContent( string content_type, List<string> owner = null, string tags = null )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "owner", owner },
                { "tags", tags },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest<JSONNode>( "GET", "/public/gameinfo_storage/v1/gameinfo_storage/entity/" + content_type, null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// The data travels as the JSON body and tags as the query. merging chooses PATCH (the
        /// default, true) or PUT on the same entity path.
        /// </summary>
        public AsyncValue<JSONNode> UpdateContent( string content_type, string content_id, MetaDataCollection data, string tags = null, bool merging = true )
        {
            var body = Helper.JSONEncode( data );

            // tags is encoded here and passed to the request as the query.
            var requestParameters = new Dictionary<string, object>()
            {
                { "tags", tags },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            string method = merging ? "PATCH" : "PUT";
            return SendSandboxRequest<JSONNode>( method, "/public/gameinfo_storage/v1/gameinfo_storage/entity/" + content_type + "/" + content_id, null, body, urlEncoded );
        }

        /// <summary>
        /// Builds the delta array as text by hand and PUTs it for the fixed "me" profile. Two
        /// deltas give "[{...},{...}]", and an empty list gives "[]".
        /// </summary>
        public AsyncValue<JSONNode> FinishInstance( List<DungeonFinishedDelta> delta )
        {
            var sb = new StringBuilder();
            sb.Append( "[" );
            bool firstDelta = true;
            foreach( var singleDelta in delta )
            {
                // The first entry gets no leading comma, so commas appear only between entries.
                if( firstDelta )
                {
                    firstDelta = false;
                }
                else
                {
                    sb.Append( "," );
                }
                // "{{" and "}}" are the format escapes for literal braces. Each value is inserted
                // through its ToString without escaping, and count is written as a quoted string:
                // Type kill, Parameters boss, Value 3 gives {"action":"kill", "target":"boss",
                // "count":"3" }.
                sb.Append( string.Format( "{{\"action\":\"{0}\", \"target\":\"{1}\", \"count\":\"{2}\" }}", singleDelta.Type, singleDelta.Parameters, singleDelta.Value ) );
            }
            sb.Append( "]" );
            // The finished array is stored under "delta" as one string value, not as a list,
            // before Helper.JSONEncode runs.
            var requestParameters = new Dictionary<string, object>()
            {
                { "delta", sb.ToString() },
            };
            var body = Helper.JSONEncode( requestParameters );
            return SendSandboxRequest<JSONNode>( "PUT", "/public/mighty/v1/mighty/profiles/me/instances", null, body );
        }

        /// <summary>
        /// seasonName is appended to the path as given.
        /// </summary>
        public AsyncValue<JSONClass> GetSeason( long clanId, string seasonName )
        {
            return SendSandboxRequest<JSONClass>( "GET", "/public/mighty/v1/mighty/guilds/" + clanId + "/seasons/" + seasonName, null, string.Empty );
        }

        /// <summary>
        /// Unlike SearchClans, offset and limit are always sent, even at 0 and 50. The three lists
        /// pass through Helper.NullIfEmpty, and cland_ids and members go out as "ids" and "users".
        /// </summary>
        public AsyncValue<JSONNode> SearchGuild( string name,
                                      string tag,
                                      string countryCode,
                                      List<object> members,
                                      List<string> cland_ids,
                                      List<object> openSeats,
                                      string application_status,
                                      object ordering,
                                      object direction,
                                      int offset = 0,
                                      int limit = 50 )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "ids", Helper.NullIfEmpty( cland_ids ) },
                { "offset", offset },
                { "limit", limit },
                { "name", name },
                { "tag", tag },
                { "countryCode", countryCode },
                { "users", Helper.NullIfEmpty( members ) },
                { "openSeats", Helper.NullIfEmpty( openSeats ) },
                { "applicationStatus", application_status },
                
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest<JSONNode>( "GET", "/public/mighty/v1/mighty/guilds", null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// All five values are always sent, with searchDelta under the key "search_delta".
        /// </summary>
        public AsyncValue<JSONNode> SearchAvailableGuild( int score, int searchDelta, int level, int offset, int limit )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "search_delta", searchDelta },
                { "offset", offset },
                { "limit", limit },
                { "score", score },
                { "level", level },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest<JSONNode>( "GET", "/public/mighty/v1/mighty/available_guilds", null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// The guild id goes into the query as "clan_id", not into the path.
        /// </summary>
        public AsyncValue<JSONNode> SearchRankedGuild( long guildId, int offset, int limit )
        {
            var requestParameters = new Dictionary<string, object>()
            {
                { "offset", offset },
                { "limit", limit },
                { "clan_id", guildId },
            };
            var urlEncoded = Helper.URLEncode( requestParameters );
            return SendSandboxRequest<JSONNode>( "GET", "/public/mighty/v1/mighty/ranked_guilds", null, string.Empty, urlEncoded );
        }

        /// <summary>
        /// GET on the server_profile path of the given profile, parsed as an untyped object.
        /// </summary>
        public Async GetUserServerProfile( string profile_id )
        {
            return SendSandboxRequest( "GET", "/public/mighty/v1/mighty/profiles/" + profile_id + "/server_profile", null, string.Empty );
        }

        #region Internal

        /// <summary>
        /// Prefix for this service's log lines, returned as a fixed string.
        /// </summary>
        public string LogPrefix
        {
            get
            {
                return "[RendezVous]";
            }
        }

        /// <summary>
        /// Starts in local mode: the plain server base URL as prefix, with versioned paths kept.
        /// </summary>
        public void Init( )
        {
           SetLocalSandbox();
        }

        public void Release( )
        {

        }

        /// <summary>
        /// The prefix is the configured base URL as it is, and paths keep "/public/vN/".
        /// SandboxName is left unchanged.
        /// </summary>
        public void SetLocalSandbox( )
        {
            m_sandboxUrl = OnlineConfiguration.ServerBaseUrl;
            m_removeRestVersion = false;
        }

        /// <summary>
        /// The sandbox's path on the servers' base address. The pattern keeps its placeholders and
        /// is filled in per request, so later changes to the authentication's space id are picked up.
        /// </summary>
        public void SetRemoteSandboxUrl( string sandboxName )
        {
            // Once filled, the prefix reads base + "/v1/spaces/<spaceId>/sandboxes/<SandboxName>",
            // and the paths appended to it lose "/public" and their version.
            m_sandboxUrl = OnlineConfiguration.ServerBaseUrl + "/v1/spaces/{spaceId}/sandboxes/{friendlyName}";
            
            SandboxName = sandboxName;
            m_removeRestVersion = true;
        }

        /// <summary>
        /// Reads the space id and environment from the shared authentication on every call, then
        /// combines the filled-in prefix with a path that may be rewritten.
        /// </summary>
        string ConvertToSandboxUrl( string url )
        {
            var spaceId = ManualSingleton<RestUbiService>.Instance.Authentification.spaceId;

            var env = string.Empty;
            var restEnv = ManualSingleton<RestUbiService>.Instance.Authentification.environment;

            // Only a UAT environment fills "{env}", with "uat-"; the sandbox pattern on the
            // servers' base address has no "{env}", so the address is the same for every
            // environment. restEnv must not be null, or ToUpper throws.
            if( restEnv.ToUpper() == "UAT" )
            {
                env = restEnv.ToLower() + "-";
            }

            // Fills every placeholder in the stored pattern. With the local prefix, anything that
            // is not a placeholder is left as it is.
            var builder = new StringBuilder(this.m_sandboxUrl);
            builder.Replace("{env}", env).Replace("{spaceId}", spaceId).Replace("{friendlyName}", SandboxName);
            
            var newUrl = url;

            // remove vX from url
            if (this.m_removeRestVersion == true)
            {
                // check whether the url is of format ... /public/vXX/.. then remove /vXX
                var fixedUrl = url;
                var fixedUrlBase = "/public/";
                var fixedUrlBaseLength = fixedUrlBase.Length;
                // The url must be at least eight characters long, or Substring throws. Cutting at
                // length - 1 keeps the leading slash, so "/public/clans/v1/clans/c" becomes
                // "/clans/v1/clans/c". Other paths keep their full text and are still scanned.
                if (fixedUrl.Substring(0, fixedUrlBaseLength) == fixedUrlBase)
                {
                    fixedUrl = fixedUrl.Substring(fixedUrlBaseLength - 1);
                }

                newUrl = fixedUrl;

                // lookupSlash starts at -1, so the first slash counts as 0 and the second, which
                // begins the segment after the first name, counts as 1.
                int index = 0;
                int urlLength = fixedUrl.Length;
                int lookupDepth = "/v*/".Length;
                Int32 lookupSlash = -1; // start from -1 since next slash we find means  /*/
                while (true)
                {
                    // The scan stops once fewer than four characters remain from index. This
                    // guarantees that index + 3 is a valid position when the segment is checked.
                    if (index + lookupDepth > urlLength)
                    {
                        break;
                    }
                    else if (fixedUrl[index] == '/')
                    {
                        lookupSlash ++;
                    }

                    // Passing a third slash means the second segment was not a version, so the
                    // search ends.
                    if (lookupSlash > 1)
                    {
                        // escape out of while check for performance, no need to find /v*/ if already on the 3rd slash
                        break;
                    }
                    else if (fixedUrl[index] == '/' && lookupSlash == 1)
                    {
                        // if found, remove bytes at index + 1, index + 2, and index + 3
                        if (fixedUrl[index + 1] == 'v' && '0' <= fixedUrl[index+2] && fixedUrl[index + 2] <= '9' && fixedUrl[index+3] == '/')
                        {
                            // Keeps the text up to and including that slash and resumes after
                            // "/vN", turning "/clans/v1/clans/c" into "/clans/clans/c".
                            newUrl = fixedUrl.Substring(0, index + 1) + fixedUrl.Substring(index + lookupDepth);
                        }
                        break;
                    }

                    ++index;
                }
            }
            
            // The prefix is joined straight to the path, so the prefix must not end in a slash if
            // the path starts with one.
            return builder.ToString() + newUrl;
        }
        
        /// <summary>
        /// Only SetRemoteSandboxUrl sets this name. It fills "{friendlyName}" in the prefix.
        /// </summary>
        public string SandboxName
        {
            get;
            private set;
        }

        /// <summary>
        /// Fails fast when the shared REST service has no game configuration: it returns an
        /// AsyncValue on which EmitExcept has already been called, and no request is sent.
        /// Otherwise it sends the HttpRequestResult and returns it as the awaited value.
        /// </summary>
        public AsyncValue<S> SendSandboxRequest<S>( string method, string url, List<string> headers, string body, string urlEncoded = null )
        {
            var service = ManualSingleton<RestUbiService>.Instance;
            if( service.GameConfiguration == null )
            {
                var failedResult = new AsyncValue<S>();
                failedResult.EmitExcept();
                return failedResult;
            }

            // A caller's header list is appended to, not copied, so reusing one list across calls
            // adds the two headers again each time.
            if( headers == null )
            {
                headers = new List<string>();
            }

            // Both headers are read from the shared service at send time, so a ticket renewed
            // between calls is picked up.
            headers.Add( "Ubi-AppId:" + service.GameConfiguration.ApplicationId );
            headers.Add( "Authorization:ubi_v1 t=" + service.Authentification.ticket );
            // The URL is converted here, per request, so the current sandbox mode, space id and
            // environment all apply to this call.
            var request = new HttpRequestResult<S>() { Method = method, Headers = headers, Url = ConvertToSandboxUrl( url ), Body = body, UrlEncoded = urlEncoded };
            request.Send();
            return request;
        }

        /// <summary>
        /// Untyped form used by methods whose reply is not parsed: it delegates with object as the
        /// result type.
        /// </summary>
        public Async SendSandboxRequest( string method, string url, List<string> headers, string body, string urlEncoded = null )
        {
            return SendSandboxRequest<object>( method, url, headers, body, urlEncoded );
        }
        #endregion // Internal
    }
}
