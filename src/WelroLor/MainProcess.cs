using UnityEngine;
using UnityEngine.UI;

using Rendavio;

using Facebook.Unity;
using System.Collections;

namespace WelroLor
{
	/// <summary>
	/// LoadScene and AndroidBackButton are fetched with GetComponent in Awake, so both must sit on
	/// this same object.
	/// </summary>
	[RequireComponent(typeof(LoadScene))]
	[RequireComponent(typeof(AndroidBackButton))]
	public class MainProcess : SingletonMonoBehaviour<MainProcess>
	{
		////////////////////////////////////////////////////////////////
		// Inspector
		[SerializeField]
		private Camera	m_mainProcessCamera	= null;

	
		[SerializeField]
		private ScenesIndex	m_startingScene	= ScenesIndex.None;

        ////////////////////////////////////////////////////////////////
        // Private
        private LoadScene			m_sceneLoader		= null;
        private ScenesIndex			m_currentScene		= ScenesIndex.None;
		private OnSceneLoaded		m_disableCamera		= null;
		private AndroidBackButton	m_androidBackButton	= null;

		/// <summary>
		/// This is set to false when the app did not start in this object's own scene, and the
		/// login scene is then not loaded from Start.
		/// </summary>
		private bool _isNormalFlow = true;
		public bool IsNormalFlow { get { return _isNormalFlow; } }
		
		public AndroidBackButton AndroidBackButton
		{
			get { return m_androidBackButton; }
		}

        public override void Awake()
		{
			base.Awake();

		    Screen.sleepTimeout = SleepTimeout.NeverSleep;
		    Input.gyro.enabled = false;
			Input.multiTouchEnabled = false;

			LogHandler.RegisterLogHandler();

			//Caching	
			m_sceneLoader			= GetComponent<LoadScene>();
			m_androidBackButton		= GetComponent<AndroidBackButton>();

			//Note: This allows the initial awake of MainProcess to do all its work necessary
			//      to allow the SetLevelToLoad() call of the tutorial flow to work properly
			//      without depending on the launch groups order.
			//      This is necessary because the "Loading" (or any) scene "Awake" or "Start"
			//      may happen earlier than the MainProcess is initialized (and hence its
			//      "LoadStartingScene()" be called.
			m_currentScene = (ScenesIndex)UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
			
			//When the level is first loaded after launch, the camera should be deactivated,
			//but conversely it should not be when the scene is loaded with MainProcess.LoadScene().
			//The code is split like this because the cameras must remain activated until the MainProcess
			//is fully initialized.
			m_disableCamera = DisableCamera;
			// The camera is only turned off here when the active scene differs from this object's
			// scene. Otherwise it stays on until the first LoadScene completes through
			// m_disableCamera.
			if (m_currentScene != (ScenesIndex)(gameObject.scene.buildIndex))
			{
				DisableCamera();
			}

			// The freeze-start callback is what loads the menu; the fade timings (0.30, 1.0, 0.30)
			// come from this constructor.
			m_gameplayToMenuFadeData = new FadeData (0.30f, 1.0f, 0.30f, null, OnGameplayToMenuFreezeStart, null, null);

			// The freeze is ended manually by the scene-loaded callback in
			// OnGameplayToMenuFreezeStart, so the fade holds until the menu has loaded.
			m_gameplayToMenuFadeData.manualFreezeSkip = true;

			// FB.Init is called only once; on later Awakes the SDK is already up and only the app
			// activation is reported.
			if (!FB.IsInitialized)
			{
				FB.Init(FacebookInitCallback);
			}
			else
			{
				FB.ActivateApp();
			}

			RedirectIOSLogs();
		}

        private void Start()
        {
	        LoadSilentLoginScene();
        }

        private void LoadSilentLoginScene()
        {
            //When the level is first loaded after launch, we do not call "LoadStartingScene" because this method uses the global data.
            //Currently the order of initialization of classes such as MightyGlobalData or MainProcess is unreliable and changes
            //based on propagation order with gobjects Awake call.

            //If MainProcess instance is ready (e.g. a user may have pressed on the start button before gobject propagation) then
            if (m_currentScene != (ScenesIndex)(gameObject.scene.buildIndex))
            {
                // The app started in another scene, so the login scene is not loaded here.
                _isNormalFlow = false;
                return;
            }

            m_startingScene = ScenesIndex.Login;
            // The login scene is loaded through the same one-second delayed coroutine as the
            // starting scene.
            StartCoroutine(LoadSceneCoroutine());   // we need to delay the loading scene call since it does not resolve within the same frame with MainProcess.Instance

        }

		public void LoadStartingScene()
		{
			// Ensure the starting scene is the menu
			m_startingScene = ScenesIndex.Menu;

			// Determine if starting tutorials
			MightyTutorialManager tutorialManager = SingletonMonoBehaviour<MightyTutorialManager>.Instance;
			if (tutorialManager.AreTutorialsAllowed())
			{
				// Shut down
				if (tutorialManager.ShouldBeShutdown())
				{
					// Deactivating the GameObject stops all of its Update calls.
					tutorialManager.gameObject.SetActive(false);	// Remove from update loop completely
				}
				// Initialize
				else
				{
					// Do initialization internally
					tutorialManager.Initialize();
					// Set the mode to load the first dungeon
					if (!tutorialManager.IsTutorialCompleted(TutorialPrimary.FirstDungeon))
					{
						MightyTutorialsData tutorialsData = SingletonMonoBehaviour<MightyTutorialManager>.Instance.TutorialsData;

						// Set the data
						LevelDescriptor levelDesc = new LevelDescriptor(
													GameModes.Tutorial,
													tutorialsData.Primary_FirstDungeon.Castle,
													tutorialsData.Primary_FirstDungeon.QuestIndex,
													StoryCastleDifficulty.NORMAL,
													null);

						// The level must be set before switching to the Loading scene, which loads
						// whatever level was stored.
						SingletonMonoBehaviour<MightyGlobalData>.Instance.SetLevelToLoad(levelDesc);
						// Load the starting scene is the loading scene
						m_startingScene = ScenesIndex.Loading;
					}
				}
			}

			// This runs for every branch, loading Menu unless the tutorial branch switched it to
			// Loading.
			StartCoroutine(LoadSceneCoroutine());
		}

		private IEnumerator LoadSceneCoroutine()
		{
			// This fixed one-second wait gives the other singletons time to initialize before the
			// scene switch.
			yield return new WaitForSeconds(1.0f);
			SingletonMonoBehaviour<MainProcess>.Instance.LoadScene(m_startingScene, null, m_disableCamera);
		}

		public void DisableCamera()
		{
			m_mainProcessCamera.gameObject.SetActive(false);
		}

		public void LoadScene(ScenesIndex sceneToLoad, Text progressionText, OnSceneLoaded onSceneLoadedWatcher = null)
		{
			// Requests for the scene already current are ignored, and the watcher is then never
			// called.
			if (m_currentScene != sceneToLoad)
			{
				m_sceneLoader.StartLoadScene((int)sceneToLoad, (int)m_currentScene, progressionText, onSceneLoadedWatcher);
				// This is updated as soon as the load starts, not when it finishes, so a second
				// request for the same scene during loading is dropped.
				m_currentScene = sceneToLoad;
			}
		}

		private void FacebookInitCallback()
		{
		}

		//Fade
		private FadeData 		m_gameplayToMenuFadeData	= null;

		private void OnGameplayToMenuFreezeStart()
        {
			RenderSettings.fog  = false;
			Time.timeScale		= 1f;
			
			// Fog and time scale are reset before the menu loads, so gameplay settings do not
			// carry over into it.
			LoadScene(ScenesIndex.Menu, null, delegate() 
			{
				// The screen stays frozen until the menu is ready, then the fade is allowed to
				// continue.
				SingletonMonoBehaviour<MightyGlobalData>.Instance.FadeOverlay.SkipFreeze();
				
				MightyAssetBundleManager.Instance.UnloadCurrentPresetVariation();

			});
		}
			
		public void StartTransitionGameplayToMenu()
		{
			SingletonMonoBehaviour<MightyGlobalData>.Instance.FadeOverlay.StartFade(m_gameplayToMenuFadeData);
		}

		private void RedirectIOSLogs()
        {
		}
	}
}
