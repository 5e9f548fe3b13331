/*
 * Holds the REST login state: the authentication record, the game configuration and values derived
 * from them. The three network Login methods clear Authentification, send a POST with an app-id
 * header and a method-specific Authorization header, and set Authentification from the response in
 * Then. LoginWithTicket builds the record locally from data embedded in the ticket, with no
 * request. GameConfiguration must be set, by Configure or directly, before the network logins run,
 * because they read ApplicationId from it.
 */
using SimpleJSON;
using System.Collections.Generic;
using System.Text;
using System;
using Rendavio;

namespace Rendavio.Online.UbiServices.Rest
{
    [Serializable]
    public class UbiServiceAuthentification
    {
        public string token;
        public string ticket;
        public string expiration;
        public string platformType;
        public string profileId;
        public string userId;
        public string username;
        public string spaceId;
        public string environment;
        public string hasAcceptedLegalOptins;
        public string accountIssues;
        public string sessionId;
        public string clientIp;
        public string serverTime;
        public string nameOnPlatform;
        public string rememberMeTicket;
        public string twoFactorAuthenticationTicket;
        /// <summary>
        /// initializeUser is the only field that is not a string; times and flags such as
        /// serverTime are kept as text.
        /// </summary>
        public bool initializeUser;
    }

    public class GameConfiguration
    {
        public string ApplicationId { get; set; }
    }

    public class SystemConfiguration
    {
    }
    public class RestUbiService : ManualSingleton<RestUbiService>
    {
        public string LogPrefix { get { return "[UbiServices]"; } }

        public void Release()
        {
        }

        public void Init()
        {
        }

        /// <summary>
        /// Stores both configurations as given, without validation.
        /// </summary>
        public void Configure(GameConfiguration gameConfiguration, SystemConfiguration systemConfiguration)
        {
            GameConfiguration = gameConfiguration;
            SystemConfiguration = systemConfiguration;
        }

        /// <summary>
        /// Reads through the singleton instance and throws NullReferenceException while
        /// Authentification is null. That includes the time before login and the time during a
        /// network login, which clears it.
        /// </summary>
        public string Env { get { return ManualSingleton<RestUbiService>.Instance.Authentification.environment; } }

        public string SpaceId { get { return ManualSingleton<RestUbiService>.Instance.Authentification.spaceId; } }

        /// <summary>
        /// Only an environment equal to "UAT", case-sensitive, inserts the prefix "uat-". Any other
        /// value, including null, replaces {env} with nothing.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                string renv = string.Empty;
                if (Env == "UAT")
                {
                    renv = Env.ToLower() + "-";
                }

                return "https://{env}public-services.backend.example/".Replace("{env}", renv);
            }
        }

        public UbiServiceAuthentification Authentification { get; private set; }

        public void SetAuthentification(UbiServiceAuthentification auth)
        {
            Authentification = auth;
        }

        public AsyncValue<UbiServiceAuthentification> LoginWithMailPassword(string mail, string password)
        {
            // The Basic credential is the base64 of the UTF-8 text mail:password. For example,
            // mail "a" and password "b" give "a:b", which encodes to "YTpi".
            List<string> headers = new List<string>();
            headers.Add("Ubi-AppId:" + GameConfiguration.ApplicationId);
            byte[] concatemail = Encoding.UTF8.GetBytes(mail + ":" + password);
            string base64email = System.Convert.ToBase64String(concatemail);
            headers.Add("Authorization: Basic " + base64email);
            // Clearing the record first means GetPlayerProfileId returns null until the response
            // arrives, and it stays null if the request fails.
            Authentification = null;
            HttpRequestResult<UbiServiceAuthentification> request = new HttpRequestResult<UbiServiceAuthentification>()
            {
                Method = "POST",
                Url = OnlineConfiguration.ServerBaseUrl + "/v2/profiles/sessions",
                Body = "{}",
                Headers = headers
            };

            // Then runs only on success, so a failed request leaves Authentification null.
            request.Then += () =>
            {
                Authentification = request.Value;
            };

            request.Send();
            return request;
        }

        public AsyncValue<UbiServiceAuthentification> LoginWithGooglePlus(string googlegames_authcode)
        {
            List<string> headers = new List<string>();
            headers.Add("Ubi-AppId:" + GameConfiguration.ApplicationId);
            // The auth code is prefixed with "code=" before base64 encoding, unlike the toolkit
            // token below, which goes into its header as is.
            byte[] gamecode = Encoding.UTF8.GetBytes("code=" + googlegames_authcode); 
            string base64code = System.Convert.ToBase64String(gamecode);
            headers.Add("Authorization: googlegames t=" + base64code);
            Authentification = null;
            HttpRequestResult<UbiServiceAuthentification> request = new HttpRequestResult<UbiServiceAuthentification>()
            {
                Method = "POST",
                Url = OnlineConfiguration.ServerBaseUrl + "/v2/profiles/sessions",
                Body = "{}",
                Headers = headers
            };

            request.Then += () =>
            {
                Authentification = request.Value;
            };

            request.Send();
            return request;
        }

        public AsyncValue<UbiServiceAuthentification> LoginWithUbimobileToolkit(string ubimobileToken)
        {
            List<string> headers = new List<string>();
            headers.Add("Ubi-AppId:" + GameConfiguration.ApplicationId);
            headers.Add("Authorization: ubimobile_v1  t=" + ubimobileToken);
            Authentification = null;
            HttpRequestResult<UbiServiceAuthentification> request = new HttpRequestResult<UbiServiceAuthentification>()
            {
                Method = "POST",
                Url = OnlineConfiguration.ServerBaseUrl + "/v1/profiles/sessions",
                Body = "{}",
                Headers = headers
            };

            request.Then += () =>
            {
                Authentification = request.Value;
            };

            request.Send();
            return request;
        }

        /// <summary>
        /// Completes synchronously, since Value is set before r is returned. The ticket's
        /// characters between the first 41 and the last 44 are base64-decoded as UTF-8 JSON. For a
        /// 100-character ticket that is Substring(41, 15). The environment, platform, pid and uid
        /// fields are copied, and the other fields stay null.
        /// </summary>
        public AsyncValue<UbiServiceAuthentification> LoginWithTicket(string ticket)
        {
            AsyncValue<UbiServiceAuthentification> r = new AsyncValue<UbiServiceAuthentification>();
            Authentification = new UbiServiceAuthentification();
            Authentification.ticket = ticket;

            // A ticket shorter than 85 characters makes Substring throw
            // ArgumentOutOfRangeException, and an invalid segment makes FromBase64String throw
            // FormatException. In either case Authentification already holds a record with only
            // the ticket.
            byte[] data = System.Convert.FromBase64String(this.Authentification.ticket.Substring(41, this.Authentification.ticket.Length - 41 - 44));
            string decodedTicket = Encoding.UTF8.GetString(data);

            JSONNode node = JSON.Parse(decodedTicket);

            this.Authentification.environment = node["environment"].Value;
            this.Authentification.platformType = node["platform"].Value;
            this.Authentification.profileId = node["pid"].Value;
            this.Authentification.userId = node["uid"].Value;
            r.Value = Authentification;
            return r;
        }

        /// <summary>
        /// Has a public setter, so it can be set without Configure.
        /// </summary>
        public GameConfiguration GameConfiguration { get; set; }

        public SystemConfiguration SystemConfiguration { get; private set; }

        /// <summary>
        /// Returns null before any login and while a network login is pending or has failed.
        /// </summary>
        public string GetPlayerProfileId()
        {
            if (Authentification == null)
            {
                return null;
            }
            return Authentification.profileId;
        }
    }
}
