using System;
using System.Collections.Generic;
using Rendavio.Online.OMS;
using Rendavio.Online.RendezVous;

namespace Rendavio.Online.Guild
{
    /// <summary>
    /// Creates a guild in three server steps: a Houston game session with its "guild_chatroom"
    /// bucket (the guild chat), then the RendezVous clan whose metadata holds that session's id,
    /// then a refresh of the player's clan profile and of the new clan, so the player shows as
    /// its leader right away. Value is set on success; on failure FailedValue holds a CreateResult
    /// and a session already started is stopped again. Steps continue on the main thread.
    /// </summary>
    public class GuildCreationTask : AsyncValue<CreateResult>
    {
        private const string c_chatBucket = "guild_chatroom";

        /// <summary>
        /// Who may join the game session: every guild member may read and post in the chat.
        /// </summary>
        private const string c_allowedPlayers = "all";

        private readonly GuildService m_service;
        private readonly string m_name;
        private readonly string m_banner;
        private readonly string m_description;
        private readonly string m_inviteType;
        private readonly int m_levelRequired;
        private readonly int m_mightyRequired;
        private readonly string m_location;

        public GuildCreationTask(GuildService service, string name, string banner, string description, string inviteType, int levelRequired, int mightyRequired, string location)
        {
            m_service = service;
            m_name = name;
            m_banner = banner;
            m_description = description;
            m_inviteType = inviteType;
            m_levelRequired = levelRequired;
            m_mightyRequired = mightyRequired;
            m_location = location;
        }

        public void Run()
        {
            var parameters = new Dictionary<string, string>();
            parameters["allowed"] = c_allowedPlayers;
            AsyncValue<GameSession> session = m_service.OnlineMobileServices.CreateGameSession(parameters);
            session.MainThreadThen += () =>
            {
                CreateChatBucket(session.Value["game_session_id"].Value);
            };
            session.MainThreadExcept += () =>
            {
                Fail(session.FailedValue);
            };
        }

        private void CreateChatBucket(string gameSessionId)
        {
            // bucket_create works on the session just started, which OMS now holds as current.
            var parameters = new Dictionary<string, string>();
            parameters["bucket"] = c_chatBucket;
            AsyncValue<SimpleJSON.JSONNode> bucket = m_service.OnlineMobileServices.CreateGameSessionBucketData(parameters);
            bucket.MainThreadThen += () =>
            {
                CreateClan(gameSessionId);
            };
            bucket.MainThreadExcept += () =>
            {
                StopGameSession(gameSessionId);
                Fail(bucket.FailedValue);
            };
        }

        private void CreateClan(string gameSessionId)
        {
            var metadata = new MetaDataCollection();
            metadata.Add("game_session_id", gameSessionId);
            metadata.Add("banner", m_banner);
            metadata.Add("description", m_description);
            metadata.Add("required_mighty", m_mightyRequired);
            metadata.Add("required_level", m_levelRequired);

            AsyncValue<ClanInfo> clan = m_service.RendezVous.CreateClan(m_service.RdvClanCategory, m_name, string.Empty, m_location, m_inviteType, metadata);
            clan.MainThreadThen += () =>
            {
                long clanId = Convert.ToInt64(clan.Value["id"].Value);
                this.LogMessage("Guild " + clanId + " created with game session " + gameSessionId);
                RefreshCaches(clanId);
            };
            clan.MainThreadExcept += () =>
            {
                StopGameSession(gameSessionId);
                Fail(clan.FailedValue);
            };
        }

        /// <summary>
        /// The guild exists once the clan is created, so a failed refresh still counts as
        /// success; the caches are then filled by the next request.
        /// </summary>
        private void RefreshCaches(long clanId)
        {
            var refresh = new AsyncCounter();
            refresh.WaitAll(m_service.RequestClanProfile(), m_service.RequestClanInfo(clanId));
            refresh.Finally += () =>
            {
                Value = new CreateResult();
            };
        }

        private void StopGameSession(string gameSessionId)
        {
            var parameters = new Dictionary<string, string>();
            parameters["game_session_id"] = gameSessionId;
            m_service.OnlineMobileServices.StopGameSession(parameters);
        }

        private void Fail(object error)
        {
            var httpError = error as HttpError;
            if (httpError != null)
            {
                FailedValue = new CreateResult(httpError.HttpCodeInt, httpError.Message);
            }
            else
            {
                FailedValue = new CreateResult(-1, "Guild creation failed");
            }
        }
    }
}
