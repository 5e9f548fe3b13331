/*
 * LoginOption stores the login settings that SaveManager reads and writes through the Savable
 * contract. MenuLogin runs the login screen: Awake goes offline, starts a silent online login, or
 * opens the debug panel filled from saved options with an optional auto login. Each login button
 * calls InitLoginButtonClicked, which writes OnlineConfiguration either from fixed values or from
 * the debug widgets, wires a fresh ConnectionCB, and hands it to the guild service's Connect. The
 * callback's handlers change no UI directly; they queue actions through AddTask, and Update runs
 * them each frame with RunTask. Update also shows the loading panel whenever m_connectionCB is
 * non-null.
 */
namespace WelroLor
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Threading;
	using SimpleJSON;
	using Rendavio;
	using Rendavio.Online;
	using Rendavio.Online.Guild;
	using Rendavio.Online.OMS;
	using UnityEngine;
	using UnityEngine.UI;

	[SavableFileName("Login.conf")]
	[Serializable]
	public class LoginOption : Savable
	{
		/// <summary>
		/// The persisted settings; SetupFromSavableObject swaps in a whole new instance, so
		/// OnlineOption always reads the most recently loaded data.
		/// </summary>
		private LoginOptionData m_data = new LoginOptionData();
		
		public LoginOption()
			: base()
		{	
		}

		public OnlineOption OnlineOption
		{
			get { return m_data.m_online; }
		}

		public override SavableData GetSavableObject()
		{
			// Returns the live instance, so a save writes whatever values the fields hold at that
			// moment.
			return this.m_data;
		}

		public override void SetupFromSavableObject( SavableData source )
		{
			// The cast throws InvalidCastException if SaveManager passes data of any other type.
			this.m_data = (LoginOptionData)source;
		}
	}

	/*
 	* Early implementation of the process to handle a login screen and a loading screen
 	*/
	#pragma warning disable 0168,0219

	public class MenuLogin : MonoBehaviourExtended
	{
		/// <summary>
		/// Guards m_tasks; AddTask and RunTask both take it.
		/// </summary>
		private object m_taskLock = new object();
		private List<Action> m_tasks = new List<Action>();
		private const bool m_guildEnable = true;
		/// <summary>
		/// Mirrors the queue length so RunTask can skip the lock on frames with nothing queued.
		/// </summary>
		private int m_taskCount;
		/*
		 * Custom data for development purpose
		 */     
		private int m_connectionTry = 0;
		/// <summary>
		/// Records which login path the last attempt used; the success handler saves it as
		/// AutoLoginMethod, and Awake's switch reads it back.
		/// </summary>
		private string AutoLogin = String.Empty;

		
		/*
	 	 * UI Element
	 	 */
		[SerializeField]
		private Text m_infoText;

		[SerializeField]
		private GameObject m_loadingIcon;

		[SerializeField]
		private GameObject m_loadingPanel;

		[SerializeField,Header("Normal Login")]
		private GameObject m_loginPanel;

	    /*
 		 * UI Element for debug connection
 		 */
		[SerializeField, Header("Debug Login")]
		private GameObject m_debugLoginPanel;

		[SerializeField]
		private GameObject m_accoutNameMenu;

		[SerializeField]
		private GameObject m_advancedPanel;

		[SerializeField]
		private Dropdown m_deviceAcountDropdown;

		[SerializeField]
		private Dropdown m_sandboxDropdown;

		[SerializeField]
		private InputField m_inputField;

		[SerializeField]
		private Toggle m_proxyToggle;
		
		[SerializeField]
		private Toggle m_advanceToggle;
		
		[SerializeField]
		private Toggle m_fixedUbiTicketToggle;

		[SerializeField]
		private Toggle m_resetAccount;

		[SerializeField]
		private Toggle m_useHoustonToggle;

		[SerializeField]
		private Toggle m_useUbiservicesToggle;

		[SerializeField]
		private Toggle m_useRendezVousToggle;

		[SerializeField]
		private Toggle m_useAutoLoginToggle;

		[SerializeField]
		private Toggle m_useNativeUbiServiceToggle;

		/// <summary>
		/// Starts with default values and is replaced by the saved options only when Awake's load
		/// succeeds.
		/// </summary>
		private LoginOption m_loginOption = new LoginOption();

		/// <summary>
		/// Non-null only while an attempt is in flight; success, failure and OnCancelButton each
		/// set it back to null.
		/// </summary>
		private ConnectionCB m_connectionCB;
		
		/// <summary>
		/// Picks one of three paths from OnlineConfiguration. In offline mode it goes straight to
		/// the starting scene. Without debug login it hides both panels and connects at once. With
		/// debug login it restores the saved options.
		/// </summary>
		public void Awake()
		{
			this.m_infoText.text = String.Empty;
			if (OnlineConfiguration.IsOffline)
			{
                OnOfflineClicked();
			}
			else if(!OnlineConfiguration.UseDebugLogin)
			{
				this.m_debugLoginPanel.SetActive(false);
				this.m_loginPanel.SetActive(false);
                OnOnlineClicked();	

			}
			else if(OnlineConfiguration.UseDebugLogin)
			{
				this.m_debugLoginPanel.SetActive(true);
				this.m_loginPanel.SetActive(false);
				bool loadSuccess = false;

				// Load errors are swallowed, so a missing or unreadable save both leave
				// loadSuccess false, and the proxy is then forced off.
				try
				{
					if (SaveManager.Instance.IsSaveExisting<LoginOption>())
					{
						SaveManager.Instance.loadSavable(this.m_loginOption);
						loadSuccess = true;
					}
				}
				catch (System.Exception)
				{
				}

				if (loadSuccess == false)
				{
					this.m_loginOption.OnlineOption.UseProxy = false;
				}

				// Copies the saved options into the widgets because InitLoginButtonClicked reads
				// the widgets, not m_loginOption, except for the proxy name.
				this.m_advancedPanel.SetActive(this.m_advanceToggle.isOn);
				this.m_proxyToggle.isOn = m_loginOption.OnlineOption.UseProxy;
				this.m_sandboxDropdown.value = m_loginOption.OnlineOption.SandboxIndex;
				this.m_useHoustonToggle.isOn = m_loginOption.OnlineOption.IsUsingHouston;
				this.m_useUbiservicesToggle.isOn = m_loginOption.OnlineOption.IsUsingUbiservices;
				this.m_useRendezVousToggle.isOn = m_loginOption.OnlineOption.IsUsingRendezVous;
				this.m_useAutoLoginToggle.isOn = m_loginOption.OnlineOption.IsUsingAutoLogin;
				this.m_useNativeUbiServiceToggle.isOn = m_loginOption.OnlineOption.IsUsingNativeUbiservice;

				// AutoLoginMethod holds the path of the last successful debug login, so a session
				// that last used UbiLogin falls through the switch and waits for a click.
				if (this.m_useAutoLoginToggle.isOn == true)
				{
					// Only SilentLogin and Offline are acted on.
					switch (m_loginOption.OnlineOption.AutoLoginMethod)
					{
						case "SilentLogin":
                            OnOnlineClicked();
                            break;
                        
                        case "Offline":
                            OnOfflineClicked();
							break;
					}
				}
			}
		}

		/// <summary>
		/// InitLoginButtonClicked replaces any earlier m_connectionCB before Connect runs. The
		/// Except handler calls this method for its retries, so every retry uses this mode,
		/// whatever button started the attempt.
		/// </summary>
		public void OnOnlineClicked()
		{
			this.AutoLogin = "SilentLogin";
		    var guildService = OnlineMainProcess.GuildService;
		    var callback = InitLoginButtonClicked();
            guildService.Connect(callback, ConnectionMode.UbimobileToolkit);
		}
		
		/// <summary>
		/// Marks the online process as neither initialized nor online. If an attempt is still held,
		/// it emits the Offline::Play step, which the StepChanged handler turns into a queued
		/// "Loading" label. It then hides the panel and loads the starting scene.
		/// </summary>
		public void OnOfflineClicked()
		{
			this.AutoLogin = "Offline";
			OnlineMainProcess.Instance.IsFullyInitialized = false;
			OnlineMainProcess.Instance.IsOnline = false;
			if (m_connectionCB != null)
			{
				m_connectionCB.EmitStepChanged("Offline::Play");
			}
			SetActiveLoginPanel(false);
			MainProcess.Instance.LoadStartingScene();
		}

		private void Update()
		{
			// Runs the queued tasks before the visibility check, so a handler that nulled
			// m_connectionCB this frame also gets its UI changes applied in this frame.
			this.RunTask();
			// Calls SetActive only when the panel's state differs from whether an attempt is in
			// flight.
			if (this.m_loadingPanel.activeSelf != (this.m_connectionCB != null))
			{
				this.m_loadingPanel.SetActive(m_connectionCB != null);
			}

			if (this.m_connectionCB != null)
			{
				// Spins the icon at 90 degrees per second; at 60 fps each frame turns it about
				// -1.5 degrees around Z.
				this.m_loadingIcon.transform.Rotate(Vector3.forward*-90*Time.deltaTime);
			}
		}

	    private void AddTask(Action action)
		{
			// The count is raised inside the same lock as the list, so RunTask never resets it
			// while an item is half added.
			lock (this.m_taskLock)
			{
				this.m_tasks.Add(action);
				Interlocked.Increment(ref this.m_taskCount);
			}
		}


		/// <summary>
		/// Copies and clears the queue before running it. Because a C# lock is re-entrant, a task
		/// that calls AddTask on the same thread lands in the emptied list and runs on the next
		/// Update. Other threads block until the batch ends.
		/// </summary>
		private void RunTask()
		{
			if (this.m_taskCount != 0)
			{
				lock (this.m_taskLock)
				{
					var tmpTasks = new List<Action>(this.m_tasks);
					this.m_tasks.Clear();
					this.m_taskCount = 0;
					foreach (var task in tmpTasks)
					{
						task();
					}
				}
			}
		}

		/// <summary>
		/// Toggles only the panel that matches the current login mode and leaves the other one as
		/// it is.
		/// </summary>
		private void SetActiveLoginPanel(bool bState)
		{
			if (OnlineConfiguration.UseDebugLogin)
			{
				this.m_debugLoginPanel.SetActive(bState);
			}
			else
			{
				m_loginPanel.SetActive(bState);
			}
		}

		public void OnCancelButton()
		{
			this.SetActiveLoginPanel(true);
			this.m_accoutNameMenu.SetActive(false);

			if (this.m_connectionCB != null)
			{
				// UserHasCancelOperation is the value the Except handler compares against to reset
				// m_connectionTry instead of retrying.
				this.m_connectionCB.FailedValue = HttpErrors.UserHasCancelOperation;
				this.m_connectionCB = null;
			}
		}

		public void OnAdvancedToggleValueChanged()
		{
			this.m_advancedPanel.SetActive(this.m_advanceToggle.isOn);
		}

		public void OnUbiLoginButtonClicked()
		{
			var guildService = OnlineMainProcess.GuildService;
			var callback = InitLoginButtonClicked();
			// Set after InitLoginButtonClicked, so a ticked fixed-ticket toggle turns
			// RdvUseUbiAuth off even when sandbox 1 set it to true.
			OnlineConfiguration.RdvUseUbiAuth = !m_fixedUbiTicketToggle.isOn;
			this.AutoLogin = "UbiLogin";
			guildService.Connect(callback, ConnectionMode.FakeUbi);
		}

		public void OnSilentLoginButtonClicked()
		{
			var guildService = OnlineMainProcess.GuildService;
			var callback = InitLoginButtonClicked();
			this.AutoLogin = "SilentLogin";
			guildService.Connect(callback, ConnectionMode.UbimobileToolkit);
		}

		public void OnGoogleLoginButtonClicked()
		{
			var guildService = OnlineMainProcess.GuildService;
			var callback = InitLoginButtonClicked();
			this.AutoLogin = "GoogleLogin";
			guildService.Connect(callback, ConnectionMode.Google);
		}

		public void OnFakeGoogleLoginButtonClicked()
		{
			var guildService = OnlineMainProcess.GuildService;
			var callback = InitLoginButtonClicked();
			this.AutoLogin = "FakeGoogleLogin";
			guildService.Connect(callback, ConnectionMode.FakeGoogle);
		}

		public void OnContinueAccountNameButtonClicked()
		{
			// Relies on an attempt being in flight; the account name menu is shown only by the
			// ProfileNameAsked handler.
			this.m_connectionCB.SetProfileName(this.m_inputField.text);
		}
		
		/*
		 * Basic implementation for callback event.
		 */
		private ConnectionCB InitLoginButtonClicked()
		{

			ConnectionCB connectionCB;
	        
			this.m_connectionCB = connectionCB = new ConnectionCB();
			
			if (!OnlineConfiguration.UseDebugLogin)
			{
			    OnlineConfiguration.IsUsingHouston = true;
                OnlineConfiguration.HoustonVersion = "0.0.2";
                OnlineConfiguration.HoustonPortal = "Google"; 

				OnlineConfiguration.IsUsingUbiServices = true;
			    OnlineConfiguration.IsUsingNativeUbiServices = true;
				OnlineConfiguration.ApplicationId = "YOUR_PROD_APP_ID";
				OnlineConfiguration.IsProdUbiservicesEnvironment = true;

				// IsProdUbiservicesEnvironment was set to true just above, so this path always
				// takes BuildId "beta1".
				if (OnlineConfiguration.IsProdUbiservicesEnvironment)
				{
					OnlineConfiguration.BuildId = "beta1";

				}
				else
				{
					OnlineConfiguration.BuildId = "uat";

                }
			    OnlineConfiguration.ResetAccount = false;   //Reset account will create a new profile id for quicker testing and development
			    OnlineConfiguration.UbiserviceDebugProfileIndex = -1;
	            OnlineConfiguration.IsUsingRendezVous = false;
                
				OnlineConfiguration.LogRequest = false;
				OnlineConfiguration.IsUsingProxy = false;
				OnlineConfiguration.ProxyName = string.Empty;
			}
			else
			{
				this.m_debugLoginPanel.SetActive(false);
				OnlineConfiguration.IsUsingProxy = m_proxyToggle.isOn;
				OnlineConfiguration.IsUsingHouston = m_useHoustonToggle.isOn;
				OnlineConfiguration.HoustonVersion = "0.0.1";
                OnlineConfiguration.HoustonPortal = "All"; 
				OnlineConfiguration.IsUsingUbiServices = m_useUbiservicesToggle.isOn;
				OnlineConfiguration.IsUsingRendezVous = m_useRendezVousToggle.isOn;
				// The dropdown is zero-based while the index is shifted by one, so the first entry
				// gives 1; the release path uses -1.
				OnlineConfiguration.UbiserviceDebugProfileIndex = m_deviceAcountDropdown.value+1;
				OnlineConfiguration.ResetAccount = m_resetAccount.isOn;
				// A dropdown value above 4 leaves ApplicationId as it was. Index 1 leaves
				// RdvIsLocalhost and RdvSandboxName as they were.
				if (this.m_sandboxDropdown.value == 0)
				{
					OnlineConfiguration.ApplicationId = "YOUR_UAT_APP_ID_A";
					OnlineConfiguration.RdvIsLocalhost = false;
					OnlineConfiguration.RdvSandboxName = "CS_PC_UAT_A";
				}
				else if (this.m_sandboxDropdown.value == 1)
				{
					OnlineConfiguration.ApplicationId = "YOUR_UAT_APP_ID_B";
					OnlineConfiguration.RdvUseUbiAuth = true;
				}
				else if (this.m_sandboxDropdown.value == 2)
				{
					OnlineConfiguration.ApplicationId = "YOUR_UAT_APP_ID_C";
					OnlineConfiguration.RdvIsLocalhost = false;
					OnlineConfiguration.RdvSandboxName = string.Empty;
				}
				else if (this.m_sandboxDropdown.value == 3)
				{
					OnlineConfiguration.ApplicationId = "YOUR_PROD_APP_ID";
					OnlineConfiguration.RdvIsLocalhost = false;
					OnlineConfiguration.RdvSandboxName = string.Empty;
				}
				else if (this.m_sandboxDropdown.value == 4)
				{
					OnlineConfiguration.ApplicationId = "YOUR_UAT_APP_ID_D";
					OnlineConfiguration.RdvIsLocalhost = false;
					OnlineConfiguration.RdvSandboxName = string.Empty;
				}
			    OnlineConfiguration.IsUsingNativeUbiServices = this.m_useNativeUbiServiceToggle.isOn;
			}

			// The proxy name comes only from the saved options; no widget sets it.
			if (OnlineConfiguration.IsUsingProxy)
			{
				OnlineConfiguration.ProxyName = this.m_loginOption.OnlineOption.ProxyName;
			}
			else
			{
				OnlineConfiguration.ProxyName = String.Empty;
			}

			// The release path forces ResetAccount to false, so only the debug toggle reaches this
			// deletion.
			if (OnlineConfiguration.ResetAccount)
			{
				// Deleting the local profile save makes the next login create a new profile.
				var path = Path.Combine(Application.persistentDataPath, "PlayerProfile.sav");
				if (File.Exists(path))
				{
					File.Delete(path);
				}
			}

			// For the name "Player1", returns a profile whose "public" object is {Name:"Player1"}
			// and whose "private" object is empty.
			connectionCB.CreateNewFederatedProfile += name =>
            {				
                var federatedProfile = new FederatedProfile();
                federatedProfile.Add("public", new JSONClass());
                federatedProfile.Add("private", new JSONClass());
                var publicNode = federatedProfile["public"].AsObject;
                publicNode.Add("Name", new JSONData(name));
                var privateNode = federatedProfile["private"].AsObject;
                return federatedProfile;
			};
			
			connectionCB.InitializeShop += () => { MightyGlobalData.Instance.ShopManager.RequestIAPInitialization(); };
			// Reads FailedValue before queuing and tries it as HttpError, then as Exception, so
			// other types show only the header line. Release and the nulling run at once, outside
			// the queue, so the loading panel hides on the next Update.
			connectionCB.Except += () =>
			{
				var error = connectionCB.FailedValue as HttpError;
				var exception = connectionCB.FailedValue as Exception;
				this.AddTask(() =>
				{
					m_infoText.text = "Connection failed.\n";
					if (error != null)
					{
						m_infoText.text += error.AsString;
					}
					else if (exception != null)
					{
						m_infoText.text += exception.ToString();
					}

					SetActiveLoginPanel(true);
					// With MaxConnectionRetry 3, a run of failures retries three times and then
					// stops with the login panel shown. A cancel resets the count.
					if (HttpErrors.UserHasCancelOperation.Equals(error))
					{
						this.m_connectionTry = 0;
					}
					else if (this.m_connectionTry < OnlineConfiguration.MaxConnectionRetry)
					{
						this.m_connectionTry++;
						this.OnOnlineClicked();
					}


				});
				connectionCB.Release();
				this.m_connectionCB = null;
			};

			// With DisplayConnectionStep off, step names map to coarse labels and unknown names
			// show "Connecting". With it on, the raw step name is shown.
			connectionCB.StepChanged += s =>
			{
				this.AddTask(() =>
				{
					if (!OnlineConfiguration.DisplayConnectionStep)
					{
					    string prefixe = "Connecting";
						switch (s)
						{
							case "Online::Play":
							    prefixe = "Authentication succeeded";
							    break;
							case "Offline::Play":
                                prefixe = "Loading";
                                break;
                            case "OnlineMobileServices::GetProfile":
                            case "OnlineMobileServices::InitConfiguration":
                            case "OnlineMobileServices::RegisterDevice":
                            case "OnlineMobileServices::ProfileCreation":
                                prefixe = "Connecting";
                                break;
                            case "UbiServices::Init":
                            case "UbiServices::LoginWithNativePlugin":
                            case "UbiServices::Login":
                                prefixe = "Authenticating";
                                break;
                            case "RendezVous::CreateRdvContentProfile":
                            case "RendezVous::DeleteContent":
                            case "RendezVous::GetRdvContentProfile":
                            case "RendezVous::RequestRdvClanProfile":
                                prefixe = "Downloading";
                                break;
                            case "Google::TestNet":
                            case "Generic::Run":
                            case "Google::Authenticate":
                            case "Google::AuthenticateResult":
                            case "FakeGoogle::Authenticate":
                            default:
                                prefixe = "Connecting";
                                break;
                        }

					    var sufixe = string.Empty;
						
						// sufixe stays empty, so the label is exactly the prefix.
						m_infoText.text = prefixe + sufixe;

					}
					else
					{
						m_infoText.text = s;
					}
				});

			};

			// OnContinueAccountNameButtonClicked answers this request by passing the input field's
			// text to SetProfileName.
			connectionCB.ProfileNameAsked += () =>
			{
				this.AddTask(() =>
				{
					this.m_accoutNameMenu.SetActive(true);
					SetActiveLoginPanel(false);
				});
			};

			connectionCB.ProfileNameSet += () =>
			{
				this.AddTask(() =>
				{
					// After a failure the login panel is left as the failure path set it; the name
					// menu is hidden in both cases.
					if (!connectionCB.IsFailed)
					{
						SetActiveLoginPanel(false);
					}

					this.m_accoutNameMenu.SetActive(false);
				});
			};

			// Like Except, this releases and drops the callback at once, while the scene change
			// waits for the next Update.
			connectionCB.Then += () =>
			{

			    AddTask (() =>
                {
                    var guildService = OnlineMainProcess.GuildService;
                    var oms = OnlineMainProcess.Instance;
                    if (OnlineConfiguration.IsUsingUbiServices)
                    {
		                oms.PlayerProfile.ProfileId = guildService.PlayerProfileId;
	                }
                    else
                    {
                        oms.PlayerProfile.ProfileId = "federated_id://" + guildService.PlayerFederatedId;
                    }

                    OnlineMainProcess.Instance.IsFullyInitialized = true;
                    OnlineMainProcess.Instance.IsOnline = true;
                    OnlineMainProcess.Instance.IsUsingHouston = OnlineConfiguration.IsUsingHouston;
                    OnlineMainProcess.Instance.IsUsingUbiServices = OnlineConfiguration.IsUsingUbiServices;
                    OnlineMainProcess.Instance.IsUsingRendezVous = OnlineConfiguration.IsUsingRendezVous;

                    if (OnlineConfiguration.UseDebugLogin)
                    {
                        // IsDirty is raised before Save, and the widget state is copied so the
                        // next Awake restores this session's choices and auto login path.
                        this.m_loginOption.IsDirty = true;
                        this.m_loginOption.OnlineOption.AutoLoginMethod = this.AutoLogin;
                        this.m_loginOption.OnlineOption.UseProxy = this.m_proxyToggle.isOn;
                        this.m_loginOption.OnlineOption.SandboxIndex = this.m_sandboxDropdown.value;
                        this.m_loginOption.OnlineOption.UseFixedUbiTicket = this.m_fixedUbiTicketToggle.isOn;
                        this.m_loginOption.OnlineOption.IsUsingHouston = this.m_useHoustonToggle.isOn;
                        this.m_loginOption.OnlineOption.IsUsingUbiservices = this.m_useUbiservicesToggle.isOn;
                        this.m_loginOption.OnlineOption.IsUsingRendezVous = this.m_useRendezVousToggle.isOn;
                        this.m_loginOption.OnlineOption.IsUsingAutoLogin = this.m_useAutoLoginToggle.isOn;
                        this.m_loginOption.OnlineOption.IsUsingNativeUbiservice = this.m_useNativeUbiServiceToggle.isOn;
                        SaveManager.Instance.Save(this.m_loginOption);
                    }

                    MainProcess.Instance.LoadStartingScene();
                    MightyTrackingManager.Init();
                    
				});
				
				connectionCB.Release();
				this.m_connectionCB = null;
			};
			
			// Hides the login panel before the connection starts; the failure handler shows it
			// again.
			this.SetActiveLoginPanel(false);
			return connectionCB;
		}
	}
#pragma warning restore 0168,0219

}
