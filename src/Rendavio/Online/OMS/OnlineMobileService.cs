/*
 * Wraps an HTTP online service. InitConfiguration fetches a HoustonConfiguration from the config
 * server, and every later request takes its endpoint URL from it. RegisterDevice or
 * RegisterGooglePlus stores a RegisteredDevice whose access token is attached to profile, session,
 * bucket and message requests. GetFederatedProfiles sets Profile and CreateGameSession sets
 * GameSession, which the session calls then check for. Most request methods write an action name
 * and fixed fields into the caller's dictionary, hand it to SendRequest and return the pending
 * AsyncValue so callers can attach Then or Except handlers. Update, called repeatedly,
 * re-registers the device once its registration is more than 30 minutes old.
 */
using System.Collections.Generic;
using System;
using Rendavio.Online.RendezVous;
using System.Net;

namespace Rendavio.Online.OMS
{
	/// <summary>
	/// Empty SimpleJSON.JSONClass subclasses that give each kind of response its own type for
	/// SendRequest's type argument.
	/// </summary>
	public class FederatedProfile : SimpleJSON.JSONClass
	{
	}

	public class GameSession : SimpleJSON.JSONClass
	{
	}

	public class GameSessions : SimpleJSON.JSONClass
	{
	}

	public class GameSessionBucketData : SimpleJSON.JSONClass
	{
	}

    [System.Serializable]
	public class ReceiptValidation : SimpleJSON.JSONClass
	{
	}
		

    /// <summary>
    /// Serializable result of CheckDLC, with one string field per value read from the DLC check
    /// response.
    /// </summary>
    [System.Serializable]
    public class CheckDLCData
    {
        public string package_version;
        public string base_url;
        public string manifest;
    }

	public class OnlineMobileService : ManualSingleton<OnlineMobileService>, ILogger
	{
		/// <summary>
		/// Each HttpWebRequest is stored as both key and value, so the dictionary works as a set.
		/// It exists only between Init and Release.
		/// </summary>
		Dictionary<HttpWebRequest, HttpWebRequest>	m_requests;
		/// <summary>
		/// Stamped by the RegisteredDevice setter on every assignment, including the null
		/// assignment in Release. Update measures the 30-minute renewal from here.
		/// </summary>
		DateTime									m_lastAuthentification = default(DateTime);
		/// <summary>
		/// Earliest time Update will check again. It starts at DateTime's default, so the first
		/// Update call always runs the check.
		/// </summary>
		DateTime									m_next = default(DateTime);
		RegisteredDevice							m_registeredDevice;
		/// <summary>
		/// Non-null while a renewal started by Update is in flight, so no second renewal overlaps
		/// it. Its Then and Except handlers reset it to null.
		/// </summary>
		AsyncValue<RegisteredDevice>				m_registering;
		
		public string				Portal					{get; private set;}
		public string				ProductId				{get; private set;}
		public string				Version 				{get; private set;}
		public HoustonConfiguration	HoustonConfiguration	{get; private set;}
		/// <summary>
		/// The setter records the assignment time so Update can tell when the registration is due
		/// for renewal.
		/// </summary>
		public RegisteredDevice		RegisteredDevice		{get {return m_registeredDevice;} private set {m_lastAuthentification = DateTime.Now; m_registeredDevice = value;}}
		public FederatedProfile		Profile					{get; private set;}
		public GameSession			GameSession				{get; private set;}
		/// <summary>
		/// Must be set by the caller before RegisterDevice, which sends it as deviceuid.
		/// </summary>
		public string				DeviceUID				{get; set;}
		
		// config server url
		public string				ConfigServerUrl			{get{return OnlineConfiguration.ServerBaseUrl + "/";}}
		
		// ILogger
		public string				LogPrefix				{get{return "[OMS]";}}

		/// <summary>
		/// Must run before any request bookkeeping, because RegisterRequest and UnregisterRequest
		/// use the dictionary created here.
		/// </summary>
		public void Init()
		{
			m_requests = new Dictionary<HttpWebRequest, HttpWebRequest>();
		}

		/// <summary>
		/// Drops all cached state. Request methods that read HoustonConfiguration or
		/// RegisteredDevice need InitConfiguration and a registration again afterwards.
		/// </summary>
		public void Release()
		{
			m_requests = null;
			HoustonConfiguration = null;
			RegisteredDevice = null;
			Profile = null;
			GameSession = null;
		}

		/// <summary>
		/// Throttled to one check every 10 seconds. Renewal needs an existing registration, no
		/// renewal in flight and more than 30 minutes since the last assignment. Example: a
		/// registration stored at 12:00:00 is renewed by the first check after 12:30:00, for
		/// example at 12:30:04.
		/// </summary>
		public void Update()
		{
			DateTime now = DateTime.Now;
			
			if(now < m_next)
				return;
			
			m_next = now + new TimeSpan(0, 0, 10);
			if(RegisteredDevice != null && m_registering == null && now > m_lastAuthentification + new TimeSpan (0, 30/*minutes*/, 0))
			{
				m_registering = RegisterDevice();
				// Clearing the flag on both success and failure lets a later Update try again.
				m_registering.Then += () => {
					m_registering = null;
				};
				m_registering.Except += () => {
					m_registering = null;
				};
			}
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException if the same request is added twice.
		/// </summary>
		void RegisterRequest(HttpWebRequest request)
		{
			m_requests.Add(request, request);
		}
		
		void UnregisterRequest(HttpWebRequest request)
		{
			m_requests.Remove(request);
		}
		
		/// <summary>
		/// A missing name is only logged; the method returns normally. For example,
		/// InitConfiguration then reads parameters["product"], and the indexer throws
		/// KeyNotFoundException for a missing key.
		/// </summary>
		void CheckMandatoryParameters(Dictionary<string, string> parameters, params string[] mandatoryParamNames)
		{
			// Check mandatory parameters
			foreach(string mandatoryParamName in mandatoryParamNames)
			{
				if(!parameters.ContainsKey(mandatoryParamName))
					this.LogError("Missing input parameter '" + mandatoryParamName + "' parameter");
			}
		}
		
		/// <summary>
		/// Overload for calls with no required names; it does nothing.
		/// </summary>
		void CheckMandatoryParameters(Dictionary<string, string> parameters)
		{
		}
		
		/// <summary>
		/// Passes each argument to LogAssert with a non-null condition, one report per null value.
		/// </summary>
		void CheckDataAilable(params object[] data)
		{
			foreach(object o in data)
			{
				this.LogAssert(o != null, "Missing Data");
			}
		}

		/// <summary>
		/// HttpRequestResult&lt;S&gt; is returned as the AsyncValue&lt;S&gt;. The request is sent
		/// before this method returns, so callers attach their Then handlers afterwards.
		/// </summary>
		public AsyncValue<S> SendRequest<S>(string method, string url, Dictionary<string, string> parameters)
		{
			HttpRequestResult<S> request = new HttpRequestResult<S>();
			request.Method = method;
			request.Url = url;
			request.Parameters = parameters;
			request.Send();
			
			return request;
		}

		/// <summary>
		/// Returns the caller's own dictionary when one is given, so the keys added by the request
		/// methods are written into the caller's object.
		/// </summary>
		Dictionary<string, string> CreateIfNull(Dictionary<string, string> inputParameters)
		{
			return (inputParameters != null) ? inputParameters : new Dictionary<string, string>();
		}
		
		/// <summary>
		/// Has to be the first call: it sets ProductId, Portal and Version, and its Then handler
		/// stores the HoustonConfiguration that supplies every other request URL.
		/// </summary>
		public Async InitConfiguration(Dictionary<string, string> inputParameters)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			
			// Required keys are product, portal and version.
			CheckMandatoryParameters(parameters, new string[] { "product", "portal", "version" });
			ProductId = parameters["product"];
			Portal = parameters["portal"];
			Version = parameters["version"];

			parameters["gzip"] = "off";
			
			string url = ConfigServerUrl;
			
			AsyncValue<HoustonConfiguration> requestResult = SendRequest<HoustonConfiguration>("GET", url, parameters);
			requestResult.Then += delegate() {
				HoustonConfiguration = requestResult.Value;
			}; 
			return requestResult;
		}
		
		/// <summary>
		/// Called with no arguments by Update for renewal. It needs HoustonConfiguration and
		/// DeviceUID; on success the setter also restarts the 30-minute renewal window.
		/// </summary>
		public AsyncValue<RegisteredDevice> RegisterDevice(Dictionary<string, string> inputParameters = null)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters);
			CheckDataAilable(HoustonConfiguration);
			
			parameters["action"] = "register";
			parameters["portal"] = Portal;
			parameters["Version"] = Version;
			parameters["productid"] = ProductId;
			parameters["deviceuid"] = DeviceUID;
			parameters["gzip"] = "off";
			
			// The warning text and the deviceuid log appear only when request logging is enabled.
			if(OnlineConfiguration.LogRequest)
				this.LogWarning("Using Fake DeviceUId " + parameters["deviceuid"]);
			
			string url = HoustonConfiguration.user_profile;
			AsyncValue<RegisteredDevice> requestResult = SendRequest<RegisteredDevice>("GET", url, parameters);
			requestResult.Then += delegate() {
				if(OnlineConfiguration.LogRequest)
					this.LogMessage("Device registration successfully received");
				RegisteredDevice = requestResult.Value;
			}; 
			return requestResult;
		}
		
		/// <summary>
		/// Same registration as RegisterDevice, but it sends the caller's authtoken with action
		/// gp_auth instead of deviceuid. It logs its warning on every call.
		/// </summary>
		public AsyncValue<RegisteredDevice> RegisterGooglePlus(Dictionary<string, string> inputParameters)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters, new string[] {"authtoken"});
			CheckDataAilable(HoustonConfiguration);
			
			parameters["action"] = "gp_auth";
			parameters["portal"] = Portal;
			parameters["Version"] = Version;
			parameters["productid"] = ProductId;
			parameters["gzip"] = "off";
			
			
			this.LogWarning("Using Google auth with token");
			
			string url = HoustonConfiguration.user_profile;
			AsyncValue<RegisteredDevice> requestResult = SendRequest<RegisteredDevice>("GET", url, parameters);
			requestResult.Then += delegate() {
				if(OnlineConfiguration.LogRequest)
					this.LogMessage("Device registration successfully received");
				RegisteredDevice = requestResult.Value;
			}; 
			return requestResult;
		}		
		
		/// <summary>
		/// Sends one data payload for the registered device's profile. SetPlayerFederatedProfile
		/// calls it once per public or private section, with public set to "1" or "0".
		/// </summary>
		public AsyncValue<SimpleJSON.JSONNode> SetPlayerFederatedProfileGameData(Dictionary<string, string> inputParameters)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters, new string[] {"data"});
			
			parameters["action"] = "game_set";
			parameters["productid"] = ProductId;
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
			parameters["gzip"] = "off"; 
			
			string url = HoustonConfiguration.user_profile;
			AsyncValue<SimpleJSON.JSONNode> requestResult = SendRequest<SimpleJSON.JSONNode>("GET", url, parameters);
			return requestResult;
		}
		
		
		/// <summary>
		/// Fetches the profile array and, on success, picks one as Profile. With no federated_id
		/// parameter, the first profile is taken. With a single id (no comma) equal to the device's
		/// federated_id, the first profile is also taken. Otherwise the first profile whose own
		/// federated_id field equals the device's is taken. Example: parameter "a,b", device id
		/// "b", profiles [{federated_id:"a"},{federated_id:"b"}] selects the second. If nothing
		/// matches, Profile keeps its previous value.
		/// </summary>
		public AsyncValue<FederatedProfile[]> GetFederatedProfiles(Dictionary<string, string> inputParameters)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckDataAilable(HoustonConfiguration, RegisteredDevice);
			
			parameters["action"] = "game_get";
			parameters["productid"] = ProductId;
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
			parameters["gzip"] = "off"; 
			
			string url = HoustonConfiguration.user_profile;
			AsyncValue<FederatedProfile[]> requestResult = SendRequest<FederatedProfile[]>("GET", url, parameters);
			requestResult.Then += delegate() {
				FederatedProfile[] profiles = requestResult.Value;
				foreach(FederatedProfile profile in profiles)
				{
					// These first two tests do not depend on the current profile, so when either
					// holds the loop stops at the first element.
					if(parameters.ContainsKey("federated_id") == false)
					{
						Profile = profile;
						return;
					}
					if(parameters["federated_id"].Contains(",") == false && parameters["federated_id"].ToString() == RegisteredDevice.device.federated_id)
					{
						Profile = profile;
						return;
					}
					if(profile["federated_id"] != null && profile["federated_id"].Value == RegisteredDevice.device.federated_id)
					{
						Profile = profile;
						return;
					}
				}
			}; 
			return requestResult;
		}
		
		/// <summary>
		/// Needs a selected Profile and the caller's allowed value. On success the response becomes
		/// GameSession, which the bucket requests read game_session_id from.
		/// </summary>
		public AsyncValue<GameSession> CreateGameSession(Dictionary<string, string> inputParameters)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters, new string[] {"allowed"});
			CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile);
			
			parameters["action"] = "start";
			parameters["productid"] = ProductId;
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
			parameters["gzip"] = "off"; 
			
			string url = HoustonConfiguration.game_session;
			AsyncValue<GameSession> requestResult = SendRequest<GameSession>("POST", url, parameters);
			requestResult.Then += delegate() {
				GameSession = requestResult.Value;
			}; 
			return requestResult;
		}
		
		/// <summary>
		/// The caller supplies game_session_id. The stored GameSession property is not changed by
		/// this call.
		/// </summary>
		public AsyncValue<GameSession> StopGameSession(Dictionary<string, string> inputParameters)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile);
			CheckMandatoryParameters(parameters, new string[] {"game_session_id"});
			
			parameters["action"] = "stop";
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
			parameters["gzip"] = "off"; 
			
			string url = HoustonConfiguration.game_session;
			AsyncValue<GameSession> requestResult = SendRequest<GameSession>("POST", url, parameters);
			return requestResult;
		}
		
		/// <summary>
		/// Sends action matchmaking and returns the raw GameSessions response; nothing is cached.
		/// </summary>
		public AsyncValue<GameSessions> ListGameSession(Dictionary<string, string> inputParameters)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters);
			CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile);
			
			parameters["action"] = "matchmaking";
			parameters["productid"] = ProductId;
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
			parameters["gzip"] = "off"; 
			
			string url = HoustonConfiguration.game_session;
			AsyncValue<GameSessions> requestResult = SendRequest<GameSessions>("POST", url, parameters);
			return requestResult;
		}
		
		/// <summary>
		/// Always takes game_session_id from the current GameSession, replacing any value the
		/// caller gave.
		/// </summary>
		public AsyncValue<SimpleJSON.JSONNode> CreateGameSessionBucketData(Dictionary<string, string> inputParameters)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters, new string[] {"bucket"});
			CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile, GameSession);
			
			parameters["action"] = "bucket_create";
			parameters["productid"] = ProductId;
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
			parameters["game_session_id"] = (string)GameSession["game_session_id"];
			parameters["gzip"] = "off"; 
			
			string url = HoustonConfiguration.game_session;
			AsyncValue<SimpleJSON.JSONNode> requestResult = SendRequest<SimpleJSON.JSONNode>("POST", url, parameters);
			return requestResult;
		}

		/// <summary>
		/// A caller-supplied game_session_id wins. The current GameSession is checked and used only
		/// when that key is absent.
		/// </summary>
		public AsyncValue<SimpleJSON.JSONNode> SetGameSessionBucketData(Dictionary<string, string> inputParameters)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters, new string[] {"bucket", "data"});
			CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile);
			
			parameters["action"] = "set";
			parameters["productid"] = ProductId;
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
			if(parameters.ContainsKey("game_session_id") == false)
			{
				CheckDataAilable(GameSession);
				parameters["game_session_id"] = (string)GameSession["game_session_id"];
			}
			parameters["gzip"] = "off"; 
			
			string url = HoustonConfiguration.game_session;
			AsyncValue<SimpleJSON.JSONNode> requestResult = SendRequest<SimpleJSON.JSONNode>("POST", url, parameters);
			return requestResult;
		}
		
		/// <summary>
		/// Same request as GetGameSessionLogBucketData; only the response type differs, a single
		/// object here and an array there.
		/// </summary>
		public AsyncValue<GameSessionBucketData> GetGameSessionObjectBucketData(Dictionary<string, string> inputParameters)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters, new string[] {"bucket"});
			CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile);
			
			parameters["action"] = "get";
			parameters["productid"] = ProductId;
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
			// Without a caller-supplied id, this reads the current GameSession.
			if(parameters.ContainsKey("game_session_id") == false)
				parameters["game_session_id"] = (string)GameSession["game_session_id"];
			parameters["gzip"] = "off"; 
			
			string url = HoustonConfiguration.game_session;
			AsyncValue<GameSessionBucketData> requestResult = SendRequest<GameSessionBucketData>("POST", url, parameters);
			return requestResult;
		}

		/// <summary>
		/// Returns the response as an array of GameSessionBucketData entries.
		/// </summary>
		public AsyncValue<GameSessionBucketData[]> GetGameSessionLogBucketData(Dictionary<string, string> inputParameters)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters, new string[] {"bucket"});
			CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile);
			
			parameters["action"] = "get";
			parameters["productid"] = ProductId;
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
			if(parameters.ContainsKey("game_session_id") == false)
				parameters["game_session_id"] = (string)GameSession["game_session_id"];
			parameters["gzip"] = "off"; 
			
			string url = HoustonConfiguration.game_session;
			AsyncValue<GameSessionBucketData[]> requestResult = SendRequest<GameSessionBucketData[]>("POST", url, parameters);
			return requestResult;
		}
		
		/// <summary>
		/// GameSession is checked even when the caller passes its own game_session_id; a
		/// caller-supplied id still takes precedence.
		/// </summary>
		public AsyncValue<SimpleJSON.JSONNode> ResetGameSessionBucketData(Dictionary<string, string> inputParameters)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters, new string[] {"bucket", "data"});
			CheckDataAilable(HoustonConfiguration, RegisteredDevice, Profile, GameSession);
			
			parameters["action"] = "reset";
			parameters["productid"] = ProductId;
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
			if(parameters.ContainsKey("game_session_id") == false)
				parameters["game_session_id"] = (string)GameSession["game_session_id"];
			parameters["gzip"] = "off"; 
			
			string url = HoustonConfiguration.game_session;
			AsyncValue<SimpleJSON.JSONNode> requestResult = SendRequest<SimpleJSON.JSONNode>("POST", url, parameters);
			return requestResult;
		}
		
		/// <summary>
		/// Reads the id from the stored registration; the null check only reports through LogAssert
		/// before the dereference.
		/// </summary>
		public string GetPlayerFederatedId()
		{
			CheckDataAilable(RegisteredDevice);
			return RegisteredDevice.device.federated_id;
		}
		
		/// <summary>
		/// Sends the profile's public and private sections as two separate game_set requests. Each
		/// successful result is appended to the list exposed as counter.UserValue, in the order
		/// their Then handlers run. A section that is absent starts no request, so a profile with
		/// neither section hands no requests to the counter.
		/// </summary>
		public Async SetPlayerFederatedProfile(FederatedProfile profile)
		{
			AsyncCounter counter = new AsyncCounter();
			List<SimpleJSON.JSONNode> userValue = new List<SimpleJSON.JSONNode>();
			counter.UserValue = userValue;
			
			// The work is wrapped in lambdas so each request starts only when its section exists.
			System.Func<Async> setPublicGameData = () =>{
				Dictionary<string, string> inputParameters = new Dictionary<string, string>();
				inputParameters["data"] = profile["public"].ToJson();
				inputParameters["public"] = "1";
				AsyncValue<SimpleJSON.JSONNode> getResult = SetPlayerFederatedProfileGameData(inputParameters);
				getResult.Then += delegate() {
					SimpleJSON.JSONNode result = getResult.Value;
					userValue.Add(result);
				};
				return getResult;
			};
			
			System.Func<Async> setPrivateGameData = () =>{
				Dictionary<string, string> inputParameters = new Dictionary<string, string>();
				inputParameters["data"] = profile["private"].ToJson();
				inputParameters["public"] = "0";
				AsyncValue<SimpleJSON.JSONNode> getResult = SetPlayerFederatedProfileGameData(inputParameters);
				getResult.Then += delegate() {
					SimpleJSON.JSONNode result = getResult.Value;
					userValue.Add(result);
				};
				return getResult;
			};
			
			// Each request started between BeginWaitList and EndWaitList is handed to the counter,
			// which is returned as the caller's single handle.
			counter.BeginWaitList();
			if(profile["public"] != null)
				counter.WaitOne(setPublicGameData());
			if(profile["private"] != null)
				counter.WaitOne(setPrivateGameData());
			counter.EndWaitList();
			return counter;
		}

		/// <summary>
		/// Unlike the game requests, the message box requests add no gzip key.
		/// </summary>
		public AsyncValue<SimpleJSON.JSONNode> GetMessageBox(Dictionary<string, string> inputParameters = null)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters);
			CheckDataAilable(HoustonConfiguration, RegisteredDevice);
			
			parameters["action"] = "get_messagebox";
			parameters["productid"] = ProductId;
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
			
			string url = HoustonConfiguration.user_profile;
			AsyncValue<SimpleJSON.JSONNode> requestResult = SendRequest<SimpleJSON.JSONNode>("GET", url, parameters);
			return requestResult;
		}

		/// <summary>
		/// Needs messageid. Only the action name and access token are added.
		/// </summary>
		public AsyncValue<SimpleJSON.JSONNode> ReadMessage(Dictionary<string, string> inputParameters = null)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters, new string[] { "messageid" });
			CheckDataAilable(HoustonConfiguration, RegisteredDevice);
			
			parameters["action"] = "read_message";
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
			
			string url = HoustonConfiguration.user_profile;
			AsyncValue<SimpleJSON.JSONNode> requestResult = SendRequest<SimpleJSON.JSONNode>("GET", url, parameters);
			return requestResult;
		}

		public AsyncValue<SimpleJSON.JSONNode> DeleteMessage(Dictionary<string, string> inputParameters = null)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters, new string[] { "messageid" });
			CheckDataAilable(HoustonConfiguration, RegisteredDevice);
			
			parameters["action"] = "delete_message";
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;
			
			string url = HoustonConfiguration.user_profile;
			AsyncValue<SimpleJSON.JSONNode> requestResult = SendRequest<SimpleJSON.JSONNode>("GET", url, parameters);
			return requestResult;
		}

		/// <summary>
		/// Needs destinations and message from the caller.
		/// </summary>
		public AsyncValue<SimpleJSON.JSONNode> SendMessage(Dictionary<string, string> inputParameters)
		{
			Dictionary<string, string> parameters = CreateIfNull(inputParameters);
			CheckMandatoryParameters(parameters, new string[] { "destinations", "message" });
			CheckDataAilable(HoustonConfiguration, RegisteredDevice);
			
			parameters["action"] = "send_message";
			parameters["productid"] = ProductId;
			parameters["ubimobi_access_token"] = RegisteredDevice.device.ubimobi_access_token;

			string url = HoustonConfiguration.user_profile;
			AsyncValue<SimpleJSON.JSONNode> requestResult = SendRequest<SimpleJSON.JSONNode>("GET", url, parameters);
			return requestResult;
		}
		
		/// <summary>
		/// Builds a new parameter dictionary, so no caller state is changed. It identifies the
		/// product under the key product, as InitConfiguration does, rather than productid.
		/// </summary>
		public AsyncValue<CheckDLCData> CheckDLC(string gameVersion)
		{
			CheckDataAilable(HoustonConfiguration);
			
			var parameters = new Dictionary<string, string>()
			{
				{ "product", ProductId },
				{"game_version", gameVersion },
				{"gzip", "off" }
			};
			
			var url = HoustonConfiguration.dlc_check;
			
			return SendRequest<CheckDLCData>("GET", url, parameters);
		}

		/// <summary>
		/// Differs from SendRequest by putting the parameters in a form-encoded body with the
		/// matching content type.
		/// </summary>
		public AsyncValue<S> SendRequesUrlEncoded<S>(string method, string url, Dictionary<string, string> parameters)
		{
			HttpRequestResult<S> request = new HttpRequestResult<S>();
			request.Method = method;
			request.Url = url;
			request.BodyUrlEncodedParameters = parameters;
			request.ContentType = "application/x-www-form-urlencoded";
			request.Send();
			
			return request;
		}

		/// <summary>
		/// Posts the caller's fields unchanged as a form body and adds none of its own.
		/// </summary>
		public AsyncValue<ReceiptValidation> ValidateIAPPurchase(Dictionary<string, string> inputParameter)
		{
			Dictionary<string, string> p = CreateIfNull(inputParameter);

			string url = HoustonConfiguration.google_receipt_validation;
			
			AsyncValue<ReceiptValidation> requestResult = SendRequesUrlEncoded<ReceiptValidation>("POST", url, p);			
			return requestResult;
		}
	}
}
