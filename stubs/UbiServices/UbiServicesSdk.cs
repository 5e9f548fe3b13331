// Stand-in for the UbiServices native SDK (its SWIG C# bindings): SDK set-up, Facade, sessions, configuration and events.
#pragma warning disable CS8981 // SWIG keeps the SDK's lower-case module class name (ubiservices).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UbiServices
{
    /// <summary>
    /// The SDK's global calls. initializeSdk, then configureSDK with the game's application and
    /// build ids, before a Facade is made; uninitializeSDK ends it (never pending here).
    /// </summary>
    public class ubiservices
    {
        internal static bool s_initialized;
        internal static GameConfig s_config;
        internal static bool s_verbose;

        public static void initializeSdk()
        {
            s_initialized = true;
        }

        public static ConfigureResult.Enum configureSDK(GameConfig config)
        {
            if (!s_initialized)
            {
                return ConfigureResult.Enum.CONFIGURE_NOT_INITIALIZED;
            }
            if (config == null || string.IsNullOrEmpty(config.m_applicationId))
            {
                return ConfigureResult.Enum.CONFIGURE_INVALID_CONFIG;
            }
            s_config = config;
            return ConfigureResult.Enum.CONFIGURE_OK;
        }

        public static void enableVerbose(bool enable)
        {
            s_verbose = enable;
        }

        public static void enableMultiLines(bool enable)
        {
        }

        public static UninitializeResult.Enum uninitializeSDK()
        {
            if (!s_initialized)
            {
                return UninitializeResult.Enum.UNINITIALIZE_NOT_INITIALIZED;
            }
            s_initialized = false;
            s_config = null;
            return UninitializeResult.Enum.UNINITIALIZE_OK;
        }
    }

    public class ConfigureResult
    {
        public enum Enum
        {
            CONFIGURE_OK,
            CONFIGURE_NOT_INITIALIZED,
            CONFIGURE_INVALID_CONFIG
        }
    }

    public class UninitializeResult
    {
        public enum Enum
        {
            UNINITIALIZE_OK,
            UNINITIALIZE_PENDING,
            UNINITIALIZE_NOT_INITIALIZED
        }
    }

    public class CredentialsType
    {
        public enum Enum
        {
            CREDENTIALS_UBIMOBILE
        }
    }

    /// <summary>
    /// A native UTF-8 string.
    /// </summary>
    public class String : IDisposable
    {
        private readonly string m_text;

        public String(string s)
        {
            m_text = s;
        }

        public string getUtf8()
        {
            return m_text;
        }

        public void Dispose()
        {
        }
    }

    public class Json : IDisposable
    {
        internal readonly string m_text;

        public Json(string s)
        {
            m_text = s;
        }

        public void Dispose()
        {
        }
    }

    public class ApplicationId : IDisposable
    {
        private readonly string m_id;

        public ApplicationId(string id)
        {
            m_id = id;
        }

        public string getTextUtf8()
        {
            return m_id;
        }

        public void Dispose()
        {
        }
    }

    public class GameConfig : IDisposable
    {
        internal readonly string m_applicationId;

        public GameConfig(ApplicationId applicationId, String buildId)
        {
            m_applicationId = applicationId != null ? applicationId.getTextUtf8() : null;
        }

        public void Dispose()
        {
        }
    }

    public class PlayerCredentials : IDisposable
    {
        internal readonly string m_token;

        public PlayerCredentials(String token, CredentialsType.Enum type)
        {
            m_token = token != null ? token.getUtf8() : null;
        }

        public void Dispose()
        {
        }
    }

    public class SessionConfig : IDisposable
    {
        public SessionConfig()
        {
        }

        public void Dispose()
        {
        }
    }

    public class ErrorDetails : IDisposable
    {
        public int m_code;
        public String m_description;

        internal ErrorDetails(int code, string description)
        {
            m_code = code;
            m_description = new String(description);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The outcome of an SDK request. The stand-in answers at once, so a result is never left
    /// processing.
    /// </summary>
    public class sdk_AsyncResult_Empty : IDisposable
    {
        private readonly string m_description;
        private ErrorDetails m_error;

        internal sdk_AsyncResult_Empty(string description, ErrorDetails error)
        {
            m_description = description;
            m_error = error;
        }

        public bool wait(int ms)
        {
            return !isProcessing();
        }

        public bool isProcessing()
        {
            return false;
        }

        public bool hasFailed()
        {
            return m_error != null;
        }

        // Cancelling a finished request changes nothing.
        public void cancel()
        {
        }

        public string getDescription()
        {
            return m_description;
        }

        public ErrorDetails getError()
        {
            return m_error;
        }

        public void Dispose()
        {
        }
    }

    public class ApplicationInfo
    {
    }

    public class sdk_AsyncResult_ApplicationInfo
    {
        private readonly ApplicationInfo m_result;
        private readonly string m_description;
        private readonly ErrorDetails m_error;

        internal sdk_AsyncResult_ApplicationInfo(ApplicationInfo result, string description, ErrorDetails error)
        {
            m_result = result;
            m_description = description;
            m_error = error;
        }

        public bool isProcessing()
        {
            return false;
        }

        public bool hasFailed()
        {
            return m_error != null;
        }

        public ApplicationInfo getResult()
        {
            return m_result;
        }

        public string getDescription()
        {
            return m_description;
        }

        public ErrorDetails getError()
        {
            return m_error;
        }
    }

    /// <summary>
    /// The entry point of a signed-in player: creates and deletes the session and hands out the
    /// authentication, configuration and event clients.
    /// </summary>
    public class Facade : IDisposable
    {
        // Error code of a rejected (invalid) ubimobile token.
        internal const int c_errorInvalidToken = 262;
        internal const int c_errorNotConfigured = 1;

        private readonly AuthenticationClient m_authenticationClient;
        private readonly ConfigurationClient m_configurationClient;
        private readonly EventClient m_eventClient;

        public Facade()
        {
            m_authenticationClient = new AuthenticationClient();
            m_configurationClient = new ConfigurationClient();
            m_eventClient = new EventClient(m_authenticationClient);
        }

        /// <summary>
        /// Signs in with a ubimobile token. The same token always gives the same profile and user;
        /// each session gets a new session id and ticket.
        /// </summary>
        public sdk_AsyncResult_Empty createSession(PlayerCredentials credentials, SessionConfig config)
        {
            if (ubiservices.s_config == null)
            {
                return new sdk_AsyncResult_Empty("createSession", new ErrorDetails(c_errorNotConfigured, "The SDK is not configured"));
            }
            if (credentials == null || string.IsNullOrEmpty(credentials.m_token) || credentials.m_token == "null")
            {
                return new sdk_AsyncResult_Empty("createSession", new ErrorDetails(c_errorInvalidToken, "Invalid ubimobile access token"));
            }
            m_authenticationClient.SetSession(SessionInfo.Create(credentials.m_token));
            return new sdk_AsyncResult_Empty("createSession", null);
        }

        public sdk_AsyncResult_Empty deleteSession()
        {
            m_authenticationClient.SetSession(null);
            return new sdk_AsyncResult_Empty("deleteSession", null);
        }

        public AuthenticationClient getAuthenticationClient()
        {
            return m_authenticationClient;
        }

        public ConfigurationClient getConfigurationClient()
        {
            return m_configurationClient;
        }

        public EventClient getEventClient()
        {
            return m_eventClient;
        }

        public void Dispose()
        {
            m_authenticationClient.SetSession(null);
        }
    }

    public class AuthenticationNotificationType
    {
        public enum Enum
        {
            NOTIFICATION_SESSION_INFO_CHANGED,
            NOTIFICATION_SESSION_INFO_RENEWED
        }
    }

    public class AuthenticationNotification
    {
        public AuthenticationNotificationType.Enum m_type;

        internal AuthenticationNotification(AuthenticationNotificationType.Enum type)
        {
            m_type = type;
        }
    }

    /// <summary>
    /// Receives the notifications raised after it was created (a session created or deleted).
    /// </summary>
    public class sdk_ListenerHandler_AuthenticationNotification
    {
        private readonly Queue<AuthenticationNotification> m_notifications = new Queue<AuthenticationNotification>();

        internal void Push(AuthenticationNotification notification)
        {
            m_notifications.Enqueue(notification);
        }

        public bool isNotificationAvailable()
        {
            return m_notifications.Count > 0;
        }

        public AuthenticationNotification popNotification()
        {
            return m_notifications.Dequeue();
        }
    }

    public class AuthenticationClient
    {
        private SessionInfo m_session;
        private readonly List<sdk_ListenerHandler_AuthenticationNotification> m_listeners = new List<sdk_ListenerHandler_AuthenticationNotification>();

        internal void SetSession(SessionInfo session)
        {
            bool changed = !ReferenceEquals(m_session, session);
            m_session = session;
            if (changed)
            {
                foreach (sdk_ListenerHandler_AuthenticationNotification listener in m_listeners)
                {
                    listener.Push(new AuthenticationNotification(AuthenticationNotificationType.Enum.NOTIFICATION_SESSION_INFO_CHANGED));
                }
            }
        }

        public sdk_ListenerHandler_AuthenticationNotification createNotificationListener()
        {
            sdk_ListenerHandler_AuthenticationNotification listener = new sdk_ListenerHandler_AuthenticationNotification();
            m_listeners.Add(listener);
            return listener;
        }

        public bool hasValidSessionInfo()
        {
            return m_session != null;
        }

        public SessionInfo getSessionInfo()
        {
            return m_session;
        }
    }

    public class ConfigurationClient
    {
        public ApplicationId getApplicationId()
        {
            return new ApplicationId(ubiservices.s_config != null ? ubiservices.s_config.m_applicationId : string.Empty);
        }

        /// <summary>
        /// The platform configuration of the configured application; "spaceId" is a space id
        /// derived from the application id (the same application always has the same space).
        /// Unknown keys give an empty string.
        /// </summary>
        public String getPlatformConfig(String key)
        {
            string name = key != null ? key.getUtf8() : null;
            if (name == "spaceId" && ubiservices.s_config != null)
            {
                return new String(SessionInfo.IdFrom("space:" + ubiservices.s_config.m_applicationId));
            }
            return new String(string.Empty);
        }
    }

    public class ProfileId
    {
        private readonly string m_id;

        internal ProfileId(string id)
        {
            m_id = id;
        }

        public string getTextUtf8()
        {
            return m_id;
        }
    }

    public class UserId
    {
        private readonly string m_id;

        internal UserId(string id)
        {
            m_id = id;
        }

        public string getTextUtf8()
        {
            return m_id;
        }
    }

    public class SessionId
    {
        private readonly string m_id;

        internal SessionId(string id)
        {
            m_id = id;
        }

        public string getTextUtf8()
        {
            return m_id;
        }
    }

    /// <summary>
    /// A signed-in session. The ticket has the shape the REST layer decodes
    /// (RestUbiService.LoginWithTicket): 41 characters, then the base64 of
    /// {"environment","platform","pid","uid"}, then 44 characters.
    /// </summary>
    public class SessionInfo
    {
        private const string c_platformType = "ubimobile";
        private const string c_environment = "UAT";

        private string m_ticket;
        private string m_profileId;
        private string m_userId;
        private string m_sessionId;
        private long m_serverTime;
        private string m_rememberMeTicket;

        internal static SessionInfo Create(string token)
        {
            SessionInfo info = new SessionInfo();
            info.m_profileId = IdFrom("profile:" + token);
            info.m_userId = IdFrom("user:" + token);
            info.m_sessionId = Guid.NewGuid().ToString();
            info.m_serverTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            info.m_rememberMeTicket = Guid.NewGuid().ToString();

            Dictionary<string, string> content = new Dictionary<string, string>
            {
                { "environment", c_environment },
                { "platform", c_platformType },
                { "pid", info.m_profileId },
                { "uid", info.m_userId }
            };
            string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(content)));
            string head = Convert.ToBase64String(RandomNumberGenerator.GetBytes(30)) + ".";
            string signature = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            info.m_ticket = head + payload + signature;
            return info;
        }

        // A stable id (Guid text) for a given seed.
        internal static string IdFrom(string seed)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(seed));
            return new Guid(hash).ToString();
        }

        public string getTicketUtf8()
        {
            return m_ticket;
        }

        public String getPlatformType()
        {
            return new String(c_platformType);
        }

        public ProfileId getProfileId()
        {
            return new ProfileId(m_profileId);
        }

        public UserId getUserId()
        {
            return new UserId(m_userId);
        }

        public String getEnvironmentName()
        {
            return new String(c_environment);
        }

        public SessionId getSessionId()
        {
            return new SessionId(m_sessionId);
        }

        // The address the servers see is not known without them.
        public String getClientIP()
        {
            return new String(string.Empty);
        }

        public long getEstimatedServerTime()
        {
            return m_serverTime;
        }

        public String getNameOnPlatform()
        {
            return new String("Player-" + m_profileId.Substring(0, 8));
        }

        public String getRememberMeTicket()
        {
            return new String(m_rememberMeTicket);
        }
    }

    public class LanguageId
    {
        public enum Enum
        {
            LANGUAGE_EN_ID,
            LANGUAGE_RU_ID
        }
    }

    public class SubtitlesActivation
    {
        public enum Enum
        {
            SUBTITLES_FOR_AUDIO_DIALOGS
        }
    }

    public abstract class EventInfoBase
    {
        internal abstract string Describe();
    }

    public class EventInfoContextStart : EventInfoBase
    {
        private readonly string m_type;
        private readonly string m_name;

        public EventInfoContextStart(String type, String name)
        {
            m_type = type.getUtf8();
            m_name = name.getUtf8();
        }

        internal override string Describe()
        {
            return "context start " + m_type + " " + m_name;
        }
    }

    public class EventInfoContextStop : EventInfoBase
    {
        private readonly string m_type;
        private readonly string m_name;

        public EventInfoContextStop(String type, String name)
        {
            m_type = type.getUtf8();
            m_name = name.getUtf8();
        }

        internal override string Describe()
        {
            return "context stop " + m_type + " " + m_name;
        }
    }

    public class EventInfoCustom : EventInfoBase
    {
        private readonly string m_name;
        private readonly string m_data;

        public EventInfoCustom(String name, Json data)
        {
            m_name = name.getUtf8();
            m_data = data != null ? data.m_text : null;
        }

        internal override string Describe()
        {
            return "custom " + m_name + " " + m_data;
        }
    }

    public class EventInfoGameLocalization : EventInfoBase
    {
        private readonly LanguageId.Enum m_audio;
        private readonly LanguageId.Enum m_text;
        private readonly LanguageId.Enum m_subtitles;
        private readonly SubtitlesActivation.Enum m_subtitlesActivation;

        public EventInfoGameLocalization(LanguageId.Enum a, LanguageId.Enum b, LanguageId.Enum c, SubtitlesActivation.Enum d)
        {
            m_audio = a;
            m_text = b;
            m_subtitles = c;
            m_subtitlesActivation = d;
        }

        internal override string Describe()
        {
            return "game localization " + m_audio + " " + m_text + " " + m_subtitles + " " + m_subtitlesActivation;
        }
    }

    /// <summary>
    /// Tracking events. There is no tracking server: an event pushed while signed in is written
    /// to the log when verbose output is on and kept in PushedEvents (its description).
    /// </summary>
    public class EventClient
    {
        private readonly AuthenticationClient m_authenticationClient;

        public readonly List<string> PushedEvents = new List<string>();

        internal EventClient(AuthenticationClient authenticationClient)
        {
            m_authenticationClient = authenticationClient;
        }

        public void pushEvent(EventInfoBase eventInfo)
        {
            if (eventInfo == null || !m_authenticationClient.hasValidSessionInfo())
            {
                return;
            }
            PushedEvents.Add(eventInfo.Describe());
            if (ubiservices.s_verbose)
            {
                UnityEngine.Debug.Log("[UbiServices] event: " + eventInfo.Describe());
            }
        }
    }
}
