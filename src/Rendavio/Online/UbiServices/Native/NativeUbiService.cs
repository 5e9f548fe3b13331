/*
 * Wraps the native SDK. Configure initializes it and creates the Facade. LoginWithUbimobileToolkit
 * runs session creation as an Async polled through its Updated callback.
 * UpdateRestAuthentification copies native session info into the REST authentication. Release
 * tears the facade, session and SDK down, and Configure calls it first, so configuring again
 * replaces the earlier state. Native objects are disposed explicitly, in Finally handlers or in
 * Release.
 */
using UnityEngine;

// Native
using UbiServices;
using ApplicationId = UbiServices.ApplicationId;
using System;
using System.Threading;

namespace Rendavio.Online.UbiServices.Native
{
    public class NativeUbiService : ManualSingleton<NativeUbiService>
    {
        /// <summary>
        /// Native handles created in Configure and disposed in Release, in the order build id,
        /// config, application id.
        /// </summary>
        private ApplicationId m_applicationId;
        private global::UbiServices.String m_applicationBuildIdStr;
        private GameConfig m_config;

        public string LogPrefix { get { return "[NativeUbiService]"; } }

        /// <summary>
        /// Null before Configure, after a failed configure and after Release.
        /// LoginWithUbimobileToolkit and UpdateRestAuthentification call it without a check, so
        /// they need a successful Configure first.
        /// </summary>
        public Facade Facade { get; private set; }

        public void Init()
        {
        }

        /// <summary>
        /// The native SDK is configured from OnlineConfiguration's ids. The applicationId argument
        /// only ends up in the REST service's GameConfiguration.
        /// </summary>
        public void Configure(string applicationId)
        {
            // Release first disposes any previous facade and handles and uninitializes the SDK
            // before it is initialized again.
            Release();
            ubiservices.initializeSdk();
            m_applicationId = new ApplicationId(OnlineConfiguration.ApplicationId);
            m_applicationBuildIdStr = new global::UbiServices.String(OnlineConfiguration.BuildId);
            m_config = new GameConfig(m_applicationId, m_applicationBuildIdStr);
            // On failure Facade stays null and the REST configuration is not touched. The new
            // handles remain in the fields, and the next Release frees them because m_config is
            // set.
            if (ubiservices.configureSDK(m_config) != ConfigureResult.Enum.CONFIGURE_OK)
            {
                Facade = null;
                return;
            }
            ubiservices.enableVerbose(true);
            ubiservices.enableMultiLines(true);
            Facade = new Facade();
            ManualSingleton<Rest.RestUbiService>.Instance.GameConfiguration = new Rest.GameConfiguration()
            {
                ApplicationId = applicationId
            };
        }

        /// <summary>
        /// Polls the native result on each Updated tick and does nothing while it is processing.
        /// When it finishes, a success sets Value. A failure logs the description and the error
        /// code, disposes the ErrorDetails through the using block, and calls EmitExcept.
        /// </summary>
        public AsyncValue<ApplicationInfo> ToAsync(sdk_AsyncResult_ApplicationInfo result)
        {
            AsyncValue<ApplicationInfo> r = new AsyncValue<ApplicationInfo>();

            r.Updated += () =>
            {
                if (!result.isProcessing())
                {
                    if (!result.hasFailed())
                    {
                        r.Value = result.getResult();
                    }
                    else
                    {
                        // Handle the error
                        string description = result.getDescription();
                        using (ErrorDetails error = result.getError())
                        {
                            UnityEngine.Debug.Log("Error " + description + " "
                                  + error.m_code + " "
                                  + error.m_description.getUtf8());
                        }

                        UnityEngine.Debug.Log("**** error ***");
                        r.EmitExcept();
                    }
                }

            };

            return r;
        }

        /// <summary>
        /// Runs as a two-phase state machine inside r.Updated, sharing the captured locals below.
        /// The first phase obtains a token and starts createSession. Later ticks poll that session
        /// result until it succeeds, fails or is cancelled.
        /// </summary>
        public Async LoginWithUbimobileToolkit(UbimobileToolkit.UbiservicesEnvironment m_env)
        {
            Async r = new Async();
            {
                PlayerCredentials credentials = null;
                sdk_AsyncResult_Empty result = null;
                DateTime startTime = DateTime.Now;
                // Stays false until createSession has been issued, so the token branch repeats on
                // every tick while the token is still "null".
                bool bHasStarted = false;

                UbimobileToolkit toolkit = UbimobileToolkit.instance;
                string token = null;

                r.Updated += () =>
                {
                    if (!bHasStarted)
                    {
                        if (result != null)
                        {
                            result.Dispose();
                            result = null;
                        }
                        if (credentials != null)
                        {
                            credentials.Dispose();
                            credentials = null;
                        }

                        // The toolkit can return the literal text "null". Deleting the token
                        // forces a fresh one; while none comes back, the next tick tries again
                        // until the request times out.
                        token = toolkit.ubimobileAccessToken_get(m_env);
                        if (token == "null")
                        {
                            toolkit.ubimobileAccessToken_delete(m_env);
                            token = toolkit.ubimobileAccessToken_get(m_env);
                        }
                        if (token == "null")
                        {
                            if ((DateTime.Now - startTime).TotalMilliseconds > OnlineConfiguration.RequestTimout)
                            {
                                r.FailedValue = new HttpError(-1, "UbimobileToolkit::TokenNull", "No ubimobile access token could be obtained");
                            }
                            return;
                        }
                        // Kept in a captured local so the Finally handler can dispose it once the
                        // Async ends.
                        credentials = new PlayerCredentials(new global::UbiServices.String(token), CredentialsType.Enum.CREDENTIALS_UBIMOBILE);

                        // The SessionConfig is disposed right after the call, while credentials
                        // and result have to outlive it.
                        using (SessionConfig config = new SessionConfig())
                        {
                            result = Facade.createSession(credentials, config);
                        }
                        // Restarting the clock gives the session request its own RequestTimout
                        // window, separate from the time spent waiting for a token.
                        startTime = DateTime.Now;
                        bHasStarted = true;
                    }

                    // Elapsed time is compared in milliseconds against RequestTimout. While the
                    // result is still processing past that limit, cancel is called on every tick.
                    if (result.isProcessing())
                    {
                        double timeElapsedInSeconds = (DateTime.Now - startTime).TotalMilliseconds;

                        if (timeElapsedInSeconds > OnlineConfiguration.RequestTimout)
                        {
                            result.cancel();
                        }
                    }
                    else
                    {
                        // The native error code and description go into the HttpError. Error code
                        // 262 also deletes the stored toolkit token. The finally block disposes
                        // the ErrorDetails even if building the HttpError throws.
                        if (result.hasFailed())
                        {
                            string description = result.getDescription();
                            ErrorDetails error = result.getError();

                            try
                            {
                                r.FailedValue = new HttpError(error.m_code, "UbiService::CreateSession", error.m_description.getUtf8());

                                if (error.m_code == 262)
                                {
                                    toolkit.ubimobileAccessToken_delete(m_env);
                                }
                            }
                            finally
                            {
                                if (error != null)
                                {
                                    error.Dispose();
                                }
                            }

                            // Unhooks this callback so the finished result is not polled again.
                            r.RemoveUpdatedCb();
                        }
                        else
                        {

                            UbimobileToolkit common = UbimobileToolkit.instance;
                            // The token is kept only after the session succeeds. If saving fails,
                            // the failure value ends the Async, which unhooks this callback.
                            if (!common.ubimobileAccessToken_save(m_env, token))
                            {
                                r.FailedValue = new HttpError(200, "UbimobileToolkit::SaveFalse", "The ubimobile access token save failed");
                                return;
                            }
                            else
                            {
                                // The session info is pushed to the REST side first. Afterwards
                                // only the first pending authentication notification is checked,
                                // and a changed or renewed session triggers a second push.
                                UpdateRestAuthentification();

                                AuthenticationNotification notification;
                                sdk_ListenerHandler_AuthenticationNotification listener;
                                listener = Facade.getAuthenticationClient().createNotificationListener();
                                if (listener.isNotificationAvailable())
                                {
                                    notification = listener.popNotification();
                                    switch (notification.m_type)
                                    {
                                        case AuthenticationNotificationType.Enum.NOTIFICATION_SESSION_INFO_CHANGED:
                                        case AuthenticationNotificationType.Enum.NOTIFICATION_SESSION_INFO_RENEWED:
                                            UnityEngine.Debug.Log("[NativeUbiservices] SessionInfoChanged");
                                            UpdateRestAuthentification();
                                            break;
                                    }
                                }
                                // Completion is emitted before the callback is removed below, so
                                // polling stops after success as well.
                                r.EmitThen();
                            }

                            r.RemoveUpdatedCb();
                        }
                    }
                };

                // Runs whatever the outcome and disposes the native result and credentials. The
                // nulling stops a second dispose of either object.
                r.Finally += () =>
                {
                    if (result != null)
                    {
                        result.Dispose();
                        result = null;
                    }
                    if (credentials != null)
                    {
                        credentials.Dispose();
                        credentials = null;
                    }
                };
            }
            return r;

        }

        /// <summary>
        /// With a valid session, builds a REST authentication from the session info plus the
        /// platform config value "spaceId". Fields that the native session does not supply are set
        /// to empty strings, expiration is left null and initializeUser is false. Without a valid
        /// session, the REST authentication is set to null.
        /// </summary>
        public void UpdateRestAuthentification()
        {
            if (Facade.getAuthenticationClient().hasValidSessionInfo())
            {
                ApplicationId appId = Facade.getConfigurationClient().getApplicationId();
                string appIdAsText = appId.getTextUtf8();
                string spaceId = Facade.getConfigurationClient().getPlatformConfig(new global::UbiServices.String("spaceId")).getUtf8();

                SessionInfo si = Facade.getAuthenticationClient().getSessionInfo();
                Rest.UbiServiceAuthentification auth = new Rest.UbiServiceAuthentification();
                auth.token = string.Empty;
                auth.ticket = si.getTicketUtf8();
                auth.platformType = si.getPlatformType().getUtf8();
                auth.profileId = si.getProfileId().getTextUtf8();
                auth.userId = si.getUserId().getTextUtf8();
                auth.username = string.Empty;
                auth.spaceId = spaceId;
                auth.environment = si.getEnvironmentName().getUtf8();
                auth.hasAcceptedLegalOptins = string.Empty;
                auth.accountIssues = string.Empty;
                auth.sessionId = si.getSessionId().getTextUtf8();
                auth.clientIp = si.getClientIP().getUtf8();
                // serverTime holds the text form of the estimated server time, so its format is
                // whatever that value's ToString produces.
                auth.serverTime = si.getEstimatedServerTime().ToString();
                auth.nameOnPlatform = si.getNameOnPlatform().getUtf8();
                auth.rememberMeTicket = si.getRememberMeTicket().getUtf8();
                auth.twoFactorAuthenticationTicket = string.Empty;
                auth.initializeUser = false;
                // Transfer to rest services
                Guild.GuildService.Instance.RestUbiServices.SetAuthentification(auth);

            }
            else
            {
                // Reset auth
                Guild.GuildService.Instance.RestUbiServices.SetAuthentification(null);
            }
        }

        /// <summary>
        /// Deletes the session and waits up to 1000 ms. The result and facade are disposed whether
        /// or not the wait finished. It then frees the three config handles, which Configure
        /// creates together, and uninitializes the SDK.
        /// </summary>
        public void Release()
        {
            if (Facade != null)
            {
                sdk_AsyncResult_Empty result = Facade.deleteSession();
                if (result.wait(1000))
                { }
                result.Dispose();
                Facade.Dispose();
                Facade = null;
            }

            if (m_config != null)
            {
                m_applicationBuildIdStr.Dispose();
                m_applicationBuildIdStr = null;
                m_config.Dispose();
                m_config = null;
                m_applicationId.Dispose();
                m_applicationId = null;
            }

            // Blocks the calling thread, sleeping 20 ms between attempts, until uninitializeSDK no
            // longer reports pending.
            while (ubiservices.uninitializeSDK() == UninitializeResult.Enum.UNINITIALIZE_PENDING)
            {
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
