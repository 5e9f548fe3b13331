using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using SimpleJSON;
using UnityEngine;
using Rendavio.Online.OMS;
using Rendavio.Online.RendezVous;
using Rendavio.Online.UbiServices.Rest;

namespace Rendavio.Online.Guild
{
    /// <summary>
    /// One login attempt started by GuildService.Connect. The steps run one after the other, each
    /// announced to ConnectionCB.StepChanged, and only for the services OnlineConfiguration turns
    /// on:
    /// Houston: InitConfiguration, RegisterDevice (Google auth in the Google modes), GetProfile,
    /// and ProfileCreation when the player has no profile yet;
    /// UbiServices: Init (native SDK or REST configuration), then Login (LoginWithNativePlugin for
    /// the native toolkit login);
    /// RendezVous: the player's content profile (fetched, or deleted when it belongs to another
    /// federated id, and created when missing), then the player's clan profile and clan;
    /// then the shop is initialised and "Online::Play" ends the attempt with EmitThen.
    /// The first failure ends it through ConnectionCB.FailedValue; a cancelled or failed
    /// ConnectionCB stops the remaining steps. Steps continue on the main thread.
    /// </summary>
    public class ConnectionTask : ILogger
    {
        /// <summary>
        /// The game's product name on the Houston configuration server.
        /// </summary>
        private const string c_houstonProduct = "welrolor";

        private bool m_profileCreationTried;
        private string m_deviceUid;
        private string m_googleAuthCode;

        public GuildService GuildService { get; set; }
        public ConnectionCB ConnectionCB { get; set; }
        public ConnectionMode ConnectionMode { get; set; }

        public string LogPrefix { get { return "[Connection] "; } }

        private OnlineMobileService Houston { get { return GuildService.OnlineMobileServices; } }
        private RestUbiService RestUbi { get { return GuildService.RestUbiServices; } }

        public void Run()
        {
            RunStep("Generic::Run", () =>
            {
                m_deviceUid = BuildDeviceUid();
                StartHouston();
            });
        }

        #region Houston

        private void StartHouston()
        {
            if (!OnlineConfiguration.IsUsingHouston)
            {
                StartUbiServices();
                return;
            }

            const string step = "OnlineMobileServices::InitConfiguration";
            RunStep(step, () =>
            {
                var parameters = new Dictionary<string, string>();
                parameters["product"] = c_houstonProduct;
                parameters["portal"] = OnlineConfiguration.HoustonPortal;
                parameters["version"] = OnlineConfiguration.HoustonVersion;
                Continue(Houston.InitConfiguration(parameters), step, RegisterDevice);
            });
        }

        /// <summary>
        /// The Google modes sign in to Houston with their auth code instead of the device id.
        /// </summary>
        private void RegisterDevice()
        {
            Houston.DeviceUID = m_deviceUid;

            if (ConnectionMode == ConnectionMode.Google || ConnectionMode == ConnectionMode.FakeGoogle)
            {
                AuthenticateGoogle(() =>
                {
                    const string googleStep = "Google::AuthenticateResult";
                    RunStep(googleStep, () =>
                    {
                        var parameters = new Dictionary<string, string>();
                        parameters["authtoken"] = m_googleAuthCode;
                        Continue(Houston.RegisterGooglePlus(parameters), googleStep, GetProfile);
                    });
                });
                return;
            }

            const string step = "OnlineMobileServices::RegisterDevice";
            RunStep(step, () =>
            {
                Continue(Houston.RegisterDevice(), step, GetProfile);
            });
        }

        private void GetProfile()
        {
            const string step = "OnlineMobileServices::GetProfile";
            RunStep(step, () =>
            {
                AsyncValue<FederatedProfile> request = GuildService.RequestFederatedProfile();
                Continue(request, step, () =>
                {
                    if (request.Value != null)
                    {
                        StartUbiServices();
                    }
                    else if (!m_profileCreationTried)
                    {
                        CreateProfile();
                    }
                    else
                    {
                        Fail(step, new HttpError(-1, step, "The new profile could not be read back"));
                    }
                });
            });
        }

        /// <summary>
        /// Asks the player for a name when OnlineConfiguration.AskForPlayerName is set (and the
        /// login screen listens), otherwise uses a default name; the profile is then read back.
        /// </summary>
        private void CreateProfile()
        {
            const string step = "OnlineMobileServices::ProfileCreation";
            m_profileCreationTried = true;
            RunStep(step, () =>
            {
                if (OnlineConfiguration.AskForPlayerName && ConnectionCB.ProfileNameAsked != null)
                {
                    var profileName = new AsyncValue<string>();
                    Continue(profileName, step, () => SendNewProfile(profileName.Value));
                    ConnectionCB.AskProfileName(profileName);
                }
                else
                {
                    SendNewProfile(DefaultPlayerName());
                }
            });
        }

        /// <summary>
        /// Part of the ProfileCreation step: runs inside it or right after the name is entered.
        /// </summary>
        private void SendNewProfile(string playerName)
        {
            FederatedProfile profile = ConnectionCB.CreateNewFederatedProfile != null
                ? ConnectionCB.CreateNewFederatedProfile(playerName)
                : NewFederatedProfile(playerName);
            Continue(Houston.SetPlayerFederatedProfile(profile), "OnlineMobileServices::ProfileCreation", GetProfile);
        }

        #endregion

        #region Google

        /// <summary>
        /// FakeGoogle makes up an auth code tied to this device. Real Google sign-in needs the
        /// Google Play Games plugin, which this build does not contain, so it fails.
        /// </summary>
        private void AuthenticateGoogle(Action next)
        {
            if (ConnectionMode == ConnectionMode.FakeGoogle)
            {
                RunStep("FakeGoogle::Authenticate", () =>
                {
                    m_googleAuthCode = "fakegoogle-" + Hash(m_deviceUid);
                    next();
                });
                return;
            }

            const string step = "Google::Authenticate";
            RunStep(step, () =>
            {
                Fail(step, new HttpError(-1, step, "Google Play Games sign-in is not available in this build"));
            });
        }

        #endregion

        #region UbiServices

        private void StartUbiServices()
        {
            if (!OnlineConfiguration.IsUsingUbiServices)
            {
                StartRendezVous();
                return;
            }

            RunStep("UbiServices::Init", () =>
            {
                if (UsesNativePlugin())
                {
                    // Also hands the application id to the REST service.
                    GuildService.NativeUbiServices.Configure(OnlineConfiguration.ApplicationId);
                    if (GuildService.NativeUbiServices.Facade == null)
                    {
                        Fail("UbiServices::Init", new HttpError(-1, "UbiServices::Init", "The UbiServices SDK could not be configured"));
                        return;
                    }
                }
                else
                {
                    ConfigureRest();
                }
                LoginUbiServices();
            });
        }

        private void LoginUbiServices()
        {
            if (UsesNativePlugin())
            {
                const string nativeStep = "UbiServices::LoginWithNativePlugin";
                RunStep(nativeStep, () =>
                {
                    Continue(GuildService.NativeUbiServices.LoginWithUbimobileToolkit(ToolkitEnvironment()), nativeStep, StartRendezVous);
                });
                return;
            }

            if ((ConnectionMode == ConnectionMode.Google || ConnectionMode == ConnectionMode.FakeGoogle) && m_googleAuthCode == null)
            {
                // Houston is off, so Google was not asked yet.
                AuthenticateGoogle(LoginUbiServices);
                return;
            }

            const string step = "UbiServices::Login";
            RunStep(step, () =>
            {
                Async login;
                switch (ConnectionMode)
                {
                    case ConnectionMode.FakeUbi:
                        login = RestUbi.LoginWithTicket(BuildDebugTicket());
                        break;
                    case ConnectionMode.Google:
                    case ConnectionMode.FakeGoogle:
                        login = RestUbi.LoginWithGooglePlus(m_googleAuthCode);
                        break;
                    default:
                        login = RestUbi.LoginWithUbimobileToolkit(UbimobileToolkit.instance.ubimobileAccessToken_get(ToolkitEnvironment()));
                        break;
                }
                Continue(login, step, StartRendezVous);
            });
        }

        private bool UsesNativePlugin()
        {
            return OnlineConfiguration.IsUsingNativeUbiServices && ConnectionMode == ConnectionMode.UbimobileToolkit;
        }

        private void ConfigureRest()
        {
            RestUbi.Configure(new GameConfiguration() { ApplicationId = OnlineConfiguration.ApplicationId }, new SystemConfiguration());
        }

        private static UbimobileToolkit.UbiservicesEnvironment ToolkitEnvironment()
        {
            return OnlineConfiguration.IsProdUbiservicesEnvironment ? UbimobileToolkit.UbiservicesEnvironment.PROD : UbimobileToolkit.UbiservicesEnvironment.UAT;
        }

        #endregion

        #region RendezVous

        /// <summary>
        /// RendezVous calls carry the UbiServices ticket. Without a session, the fixed debug
        /// ticket is used when RdvUseUbiAuth is off; otherwise the step fails.
        /// </summary>
        private void StartRendezVous()
        {
            if (!OnlineConfiguration.IsUsingRendezVous)
            {
                Finish();
                return;
            }

            const string step = "RendezVous::GetRdvContentProfile";
            RunStep(step, () =>
            {
                if (OnlineConfiguration.RdvIsLocalhost || string.IsNullOrEmpty(OnlineConfiguration.RdvSandboxName))
                {
                    GuildService.RendezVous.SetLocalSandbox();
                }
                else
                {
                    GuildService.RendezVous.SetRemoteSandboxUrl(OnlineConfiguration.RdvSandboxName);
                }

                if (RestUbi.GameConfiguration == null)
                {
                    ConfigureRest();
                }

                if (RestUbi.Authentification == null)
                {
                    if (OnlineConfiguration.RdvUseUbiAuth)
                    {
                        Fail(step, new HttpError(-1, step, "RendezVous needs a UbiServices session"));
                        return;
                    }
                    RestUbi.LoginWithTicket(BuildDebugTicket());
                }

                if (!OnlineConfiguration.IsUsingHouston)
                {
                    // The content profile links the RendezVous profile to the Houston one; without
                    // Houston there is nothing to link.
                    RequestClanProfile();
                    return;
                }

                string profileId = GuildService.PlayerProfileId;
                AsyncValue<ContentProfile> request = GuildService.RequestContentProfile(profileId);
                request.MainThreadThen += () =>
                {
                    if (IsStopped())
                    {
                        return;
                    }

                    ContentProfile profile = request.Value;
                    if (profile != null && profile["document"]["federated_id"].Value == GuildService.PlayerFederatedId)
                    {
                        RequestClanProfile();
                    }
                    else if (profile != null)
                    {
                        DeleteContentProfile(profileId);
                    }
                    else
                    {
                        CreateContentProfile(profileId);
                    }
                };
                request.MainThreadExcept += () =>
                {
                    // Not found: this profile has never played online.
                    if (!IsStopped())
                    {
                        CreateContentProfile(profileId);
                    }
                };
            });
        }

        private void DeleteContentProfile(string profileId)
        {
            const string step = "RendezVous::DeleteContent";
            RunStep(step, () =>
            {
                Continue(GuildService.RendezVous.DeleteContent(GuildService.RdvUserProfileContentType, profileId), step, () => CreateContentProfile(profileId));
            });
        }

        private void CreateContentProfile(string profileId)
        {
            const string step = "RendezVous::CreateRdvContentProfile";
            RunStep(step, () =>
            {
                var metadata = new MetaDataCollection();
                metadata.Add("federated_id", GuildService.PlayerFederatedId);
                AsyncValue<JSONNode> create = GuildService.RendezVous.CreateContent(GuildService.RdvUserProfileContentType, metadata, null, null);
                Continue(create, step, () =>
                {
                    Continue(GuildService.RequestContentProfile(profileId), step, RequestClanProfile);
                });
            });
        }

        /// <summary>
        /// Also loads the player's clan, so the guild pages and the chat know its game session.
        /// </summary>
        private void RequestClanProfile()
        {
            const string step = "RendezVous::RequestRdvClanProfile";
            RunStep(step, () =>
            {
                Continue(GuildService.RequestClanProfile(), step, () =>
                {
                    long guildId = GuildService.GetPlayerGuildId();
                    if (guildId == -1)
                    {
                        Finish();
                        return;
                    }
                    Continue(GuildService.RequestClanInfo(guildId), step, Finish);
                });
            });
        }

        #endregion

        private void Finish()
        {
            RunStep("Online::Play", () =>
            {
                if (ConnectionCB.InitializeShop != null)
                {
                    ConnectionCB.InitializeShop();
                }
                ConnectionCB.EmitThen();
            });
        }

        #region Helpers

        /// <summary>
        /// Announces the step and runs it, unless the attempt already ended; an exception thrown
        /// by the step fails the attempt with that exception.
        /// </summary>
        private void RunStep(string step, Action body)
        {
            if (IsStopped())
            {
                return;
            }

            ConnectionCB.EmitStepChanged(step);
            try
            {
                body();
            }
            catch (Exception e)
            {
                this.LogError(step + " threw " + e);
                Fail(step, e);
            }
        }

        /// <summary>
        /// Runs next on the main thread once request succeeds, or fails the attempt with its
        /// error.
        /// </summary>
        private void Continue(Async request, string step, Action next)
        {
            request.MainThreadThen += () =>
            {
                if (IsStopped())
                {
                    return;
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    this.LogError(step + " threw " + e);
                    Fail(step, e);
                }
            };
            request.MainThreadExcept += () =>
            {
                Fail(step, request.FailedValue);
            };
        }

        private void Fail(string step, object error)
        {
            if (IsStopped())
            {
                return;
            }

            this.LogWarning(step + " failed");
            ConnectionCB.FailedValue = error != null ? error : new HttpError(-1, step, step + " failed");
        }

        /// <summary>
        /// True once the attempt succeeded, failed or was cancelled by the player.
        /// </summary>
        private bool IsStopped()
        {
            return ConnectionCB.Triggered;
        }

        /// <summary>
        /// The device id, made distinct per debug profile, and new on every login when the account
        /// is to be reset.
        /// </summary>
        private static string BuildDeviceUid()
        {
            string deviceUid = SystemInfo.deviceUniqueIdentifier;
            if (OnlineConfiguration.UbiserviceDebugProfileIndex > 0)
            {
                deviceUid += "_" + OnlineConfiguration.UbiserviceDebugProfileIndex;
            }
            if (OnlineConfiguration.ResetAccount)
            {
                deviceUid += "_" + Guid.NewGuid().ToString("N");
            }
            return deviceUid;
        }

        private string DefaultPlayerName()
        {
            return "Player" + Hash(m_deviceUid).Substring(0, 6);
        }

        /// <summary>
        /// A profile shaped like the one the login screen builds: a public part with the name and
        /// an empty private part.
        /// </summary>
        private static FederatedProfile NewFederatedProfile(string playerName)
        {
            var profile = new FederatedProfile();
            var publicPart = new JSONClass();
            publicPart.Add("Name", new JSONData(playerName));
            profile.Add("public", publicPart);
            profile.Add("private", new JSONClass());
            return profile;
        }

        /// <summary>
        /// A UbiServices ticket built on the device for debug logins, in the layout that
        /// RestUbiService.LoginWithTicket reads: a 41-character header, the base64 JSON of the
        /// session (environment, platform, pid, uid) and a 44-character signature. The ids are
        /// derived from the device id, so the same device always gets the same debug profile.
        /// </summary>
        private string BuildDebugTicket()
        {
            string environment = OnlineConfiguration.IsProdUbiservicesEnvironment ? "PROD" : "UAT";
            var session = new JSONClass();
            session.Add("environment", new JSONData(environment));
            session.Add("platform", new JSONData("uplay"));
            session.Add("pid", new JSONData(HashGuid("pid:" + m_deviceUid)));
            session.Add("uid", new JSONData(HashGuid("uid:" + m_deviceUid)));

            string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(session.ToJson()));
            return "debug-ticket".PadRight(41, '.') + payload + "debug-signature".PadRight(44, '.');
        }

        private static string Hash(string text)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        private static string HashGuid(string text)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).ToString();
            }
        }

        #endregion
    }
}
