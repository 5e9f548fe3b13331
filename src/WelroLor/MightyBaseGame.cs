/*
 * Runs one gameplay session. On Awake it seeds the spawner RNG, loads GameData, finds or
 * instantiates the 3C, UI, post-process, game system, level and audio modules as children of this
 * object, and starts a mode state machine chosen from the serialized game mode. Each frame it
 * ticks that state machine and a framerate sampler, then, unless paused, updates the modules by
 * hand in a fixed order. Floor changes go through GoToFloor, which pauses play, stores the target
 * index and starts a fade whose callbacks load the floor, resume time and start the intro.
 * IntroComplete then signals the state machine and re-arms the Android back button, while pause,
 * revive, level end and quitting pair UI calls with state-machine signals and analytics built from
 * per-floor damage and framerate trackers.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Root of the gameplay scene: every module it creates is parented under this object, and
    /// Update and LateUpdate here drive those modules instead of their own Unity callbacks.
    /// </summary>
    public class MightyBaseGame : SingletonMonoBehaviour<MightyBaseGame>
    {
        // Exposed parameters
        [Header("Game params")]
        [SerializeField]
        private GameModes m_gameMode;

        /// MODULES
        [Header("!! WARNING !! You should modify the \"CurrentLevel\" prefab if you want to iterate, not the \"CurrentLevel_Empty\" prefab")]
        [Header("Game modules")]
        [SerializeField]
        private GameObject m_levelPrefab;
        /// <summary>
        /// Set once in Awake, either from the level prefab or from a bare EmptyMightyLevel added to
        /// this object when no prefab yields one.
        /// </summary>
        private EmptyMightyLevel m_currentLevel;
        /// <summary>
        /// Written by GoToFloor before the load fade starts, because the fade callbacks and
        /// StartFloorIntro read it later to know which floor to load and whether it is the first
        /// one (index 0). It keeps the last requested index after loading.
        /// </summary>
        private int m_nextFloorIndexToLoad;

        //Combat & inputs
        [SerializeField]
        private GameObject m_3CPrefab;
        /// <summary>
        /// Ticked in both Update and LateUpdate, the only module with a late update.
        /// </summary>
        private Mighty3CManager m_3C = null;

        [SerializeField]
        private GameObject m_UIPrefab;
        /// <summary>
        /// Read by many methods without a null check. StartFade is the exception and silently skips
        /// the fade when it is null.
        /// </summary>
        protected MightyUIManager m_UI;

        [SerializeField]
        private GameObject m_gameSystemPrefab;
        /// <summary>
        /// Ticked by hand in Update and told before each floor load so it can prepare.
        /// </summary>
        private WelroLorSystem m_gameSystem;

        /// <summary>
        /// Built in SetGameMode from the serialized mode. Every SetSignal call is forwarded here,
        /// and it is ticked in Update even while the game is paused.
        /// </summary>
        private WelroLorModeLogic m_gameModeFSM;

        [SerializeField]
        private GameObject m_postProcessPrefab;
        private MightyPostProcessManager m_postProcess;

        /// PRIVATE VARIABLES
        protected bool m_isPaused;
        /// <summary>
        /// Fade for regular floor changes. Its callbacks load the floor and then start the floor
        /// intro, see InitializeFadeData.
        /// </summary>
        protected FadeData m_loadFloorFadeData;
        /// <summary>
        /// Fade played once from Start. Its only callback begins the first floor's intro and launch
        /// tracking.
        /// </summary>
        protected FadeData m_initialLoadFadeData;
        /// <summary>
        /// Fade used when the intro sequence is skipped or ends. Like the boss-intro fade below, it
        /// hands control back to IntroComplete.
        /// </summary>
        private FadeData m_postIntroFadeData;
        private FadeData m_bossIntroFadeData;
        /// <summary>
        /// Whole seconds of Time.time captured in Awake. It is the RNG seed both at launch and on
        /// every retry, so a retried level replays the same random sequence from the spawner.
        /// </summary>
        private int m_timeSinceLaunch;

        [System.NonSerialized]
        public DungeonAudio m_dungeonAudio;

        /// PUBLIC
        public static GameData GameData { 
            get { 
                // Static, so it is shared by all instances. It stays null until an instance's
                // Awake has loaded the asset from Resources.
                return s_gameData; 
            }
        }

        private static GameData s_gameData = null;

        public GameModes GameMode{ get { return m_gameMode; } }
        public EmptyMightyLevel CurrentLevel { get { return m_currentLevel; } }
        public int NextFloorIndexToLoad { get { return m_nextFloorIndexToLoad; } }
        /// <summary>
        /// Forwards to the UI module, so it can only be used after Awake has created m_UI.
        /// </summary>
        public Canvas InWorldCanvas { get { return m_UI.InWorldCanvas; } }

        protected WelroLorModeLogic GameModeFSM { get { return m_gameModeFSM; } }

        public DungeonAudio DungeonAudio { get { return m_dungeonAudio; } }

        // Estimators for framerate
        private FloorFramerateTracker m_floorFramerateTracker = new FloorFramerateTracker();

        // Trackable damage values
        private FloorDamageTracker m_floorDamageTracker;

        /// <summary>
        /// Setup order matters. The RNG is seeded first, then modules are created, then the level
        /// is registered with MightyDataManager before the audio reads the level's preset. The fade
        /// data is built last, so Start can already use the initial fade.
        /// </summary>
        protected virtual void Awake()
        {
            // Seeding
            m_timeSinceLaunch = (int)Time.time;

            // Must run before anything that spawns. The same seed is applied again in RetryLevel.
            SetRNGSeeds();

            // Retrieve Game Data
            s_gameData = Resources.Load<GameData>("Data/GameData/GameData");

            /// MODULES INITIALIZATION
            m_3C = InstantiateElement<Mighty3CManager>(m_3CPrefab);
			m_UI = InstantiateElement<MightyUIManager>(m_UIPrefab);
            m_postProcess = InstantiateElement<MightyPostProcessManager>(m_postProcessPrefab);

            // UI initialization needs to occur after the 3C initialization (since some game data must be loaded before), but before the game system is started
            m_gameSystem = InstantiateElement<WelroLorSystem>(m_gameSystemPrefab);

            //LEVEL GENERATION
            var levelPrefab = m_levelPrefab;

            // Uses an existing EmptyMightyLevel child if there is one. Otherwise the level prefab
            // is instantiated, and the result is null only when neither exists.
            m_currentLevel = InstantiateElement<EmptyMightyLevel>(levelPrefab);
            
            // Temporary, for debug
            if (m_currentLevel == null)
            {
                Debug.LogWarning("No level in the scene, creating empty level.");
                m_currentLevel = gameObject.AddComponent<EmptyMightyLevel>();
            }
			
            MightyDataManager.Instance.CurrentLevel = m_currentLevel;

          // Audio
			m_dungeonAudio = InstantiateElement<DungeonAudio>(MightyDataManager.Instance.DungeonAudioSourcesPrefab);
            
            // Needs a non-null level and audio module; the fallback above ensures the level at
            // least exists.
            m_dungeonAudio.SetPresetSoundData(m_currentLevel.Preset.PresetSoundData);

            SetGameMode(m_gameMode);
            
            InitializeFadeData();
        }

        private void SetGameMode(GameModes curGameMode)
        {
            // Any mode value not listed falls back to story logic, so m_gameModeFSM is never left
            // null.
            switch( curGameMode )
            {
                case GameModes.Story:
                    m_gameModeFSM = new StoryModeLogic( this );
                    break;
                case GameModes.Rift:
                    m_gameModeFSM = new RiftModeLogic( this );
                    break;
                case GameModes.Tutorial:
                    m_gameModeFSM = new TutorialModeLogic( this );
                    break;
                default:
                    m_gameModeFSM = new StoryModeLogic( this );
                    break;
            }

            // Every mode begins in the Pause state. Gameplay is only signalled to start later,
            // from IntroComplete.
            m_gameModeFSM.Start( WelroLorStates.Pause );
        }

        private void Start()
        {
            // Opens the session with the initial fade. When it completes, StartInitialFloorIntro
            // runs and begins floor 0's intro.
            StartFade( ref m_initialLoadFadeData);

            // BUGFIX : because an android BACK event could be lauched WHILE this scene is loading and the input module is disabled, so the event would not be reset and the levels after would bug.
            MainProcess.Instance.AndroidBackButton.enabled = false;
        }

        // Instantiate a game element and retrieve the MonoBehaviourExtended from the game module "root"
        private T InstantiateElement<T>( GameObject prefab ) where T : MonoBehaviourExtended
        {
            // Looks for an existing component first, so modules already placed under this object
            // in the scene are reused rather than duplicated. The search also includes components
            // on this object itself.
            T instantiatedElement = null;
            // Try to find a previously instanciated element
            instantiatedElement = this.GetComponentInChildren<T>();

            // If none, instantiate it
            if( instantiatedElement == null && prefab != null)
            {
                GameObject newElement = null;
                newElement = Instantiate( prefab ) as GameObject;
                // The false argument keeps the prefab's local position, rotation and scale
                // relative to this parent instead of preserving its world transform.
                newElement.transform.SetParent( this.transform, false );

                // Returns null if the prefab's root object lacks a T component; only the root is
                // searched here.
                instantiatedElement = newElement.GetComponent<T>();
            }

            return instantiatedElement;
        }

        protected virtual void InitializeFadeData()
        {
            // Arguments are three durations followed by four callbacks, matched by position. Floor
            // loads use the second and third callback slots, the initial load uses only the third,
            // and both intro fades use only the second.
            m_loadFloorFadeData = new FadeData( 0.5f,0.5f,0.5f, null, LoadFloorFadeInComplete, LoadFloorFreezeComplete, null );
            m_initialLoadFadeData = new FadeData( 0,0.5f,0.5f, null,null,  LoadInitialFloorFreezeComplete, null );
            m_postIntroFadeData = new FadeData( 0.3f,0.3f,0.3f, null,IntroComplete, null,null );
            m_bossIntroFadeData = new FadeData( 0.3f, 0.2f,0.3f, null, IntroComplete, null,null );
        }

        /// <summary>
        /// Public, so the UI is initialized on request rather than in Awake.
        /// </summary>
        public void InitializeUI()
        {
            m_UI.Initialize();
        }

        /// <summary>
        /// The state machine and framerate sampler run before the pause check, so they keep working
        /// while paused. The modules below are skipped entirely when paused.
        /// </summary>
        private void Update()
        {
            m_gameModeFSM.ManualUpdate();

            m_floorFramerateTracker.OnUpdate();

            if( m_isPaused )
            {
                return;
            }

            // Fixed update order: 3C, game system, UI, then post-process. A null module is skipped
            // rather than failing.
            UpdateElement( m_3C );
            UpdateElement( m_gameSystem );
            UpdateElement( m_UI );
            UpdateElement( m_postProcess );
        }

        /// <summary>
        /// Logs how many ParticleSystem components exist on this object and all its children.
        /// </summary>
        private void DEBUG_PARTSYSTEM()
        {
            var allPartSystem = gameObject.GetComponentsInChildren<ParticleSystem>();
            Debug.LogWarning(allPartSystem.Length + " PARTICLE SYSTEMS" );
        }

        private void UpdateElement( MonoBehaviourExtended elementToUpdate )
        {
            if( elementToUpdate != null )
            {
                elementToUpdate.ManualUpdate();
            }
        }

        private void LateUpdate()
        {
            LateUpdateElement( m_3C );
        }

        private void LateUpdateElement( MonoBehaviourExtended elementToUpdate )
        {
            if( elementToUpdate != null )
            {
                elementToUpdate.ManualLateUpdate();
            }
        }

        /// <summary>
        /// A new System.Random built from the same seed restarts the identical pseudo-random
        /// sequence.
        /// </summary>
        private void SetRNGSeeds()
        {
            MightySpawner.RNG = new System.Random( m_timeSinceLaunch );
        }

        /// <summary>
        /// A null UI means no fade plays, so none of that fade's callbacks will run either.
        /// </summary>
        private void StartFade( ref FadeData fadeData )
        {
            if( m_UI != null )
            {
                m_UI.StartFade( fadeData );
            }
        }

        protected void PauseGame()
        {
            m_isPaused = true;
            // A time scale of zero freezes scaled time and deltaTime. The framerate tracker uses
            // unscaled time and keeps sampling.
            Time.timeScale = 0;
        }

        protected void ResumeGame()
        {
            m_isPaused = false;
            Time.timeScale = 1;
        }

        //external signals
        public void SetSignal( GameSignals signal )
        {
            m_gameModeFSM.SetSignal(signal);
        }

        //external actions
        public void FloorChangeTriggered()
        {
            m_UI.HideGameUI();
            // disable inputs
            ControlManager.Instance.Lock = true;

            m_currentLevel.FloorExitVfx.ActivateVFX();

            // Disable the android's back button
            MainProcess.Instance.AndroidBackButton.enabled = false;
        }

        /// <summary>
        /// Reports the finished floor with the current floor index, then clears both trackers so
        /// the next floor starts from zero, and only then requests the next floor.
        /// </summary>
        public void GoToNextFloor()
        {
            // Floor end analytics
            HumanGamePlayer humanPlayer = WelroLorEntitiesManager.Instance.HumanPlayer;

            var playerWeapon = humanPlayer.EquipmentComponent.GearEquipment[GearSlot.MainHand];
            var playstyle = GearSystemData.GetPlaystyleFromGearType(playerWeapon.EquipmentType);
            // Ratio of current to base HP, sent with each tracking event.
            float playerHealthFactor = humanPlayer.CurrentStats.HP / humanPlayer.BaseStats.HP;

            var miPlayerProfile = MightyGlobalData.Instance.PlayerProfile;
            int preLevelMetascore = (int)miPlayerProfile.Metascore;
            int preLevelMetascoreCastle = (int)miPlayerProfile.GetMetascore(CurrentLevel.CastleElement, CurrentLevel.CastleElementalReduction);

            MightyTrackingManager.FloorEndEvent(m_currentLevel.QuestId, playstyle, m_gameMode, m_currentLevel.CurrentFloorIndex,
                playerHealthFactor, (int)humanPlayer.BaseStats.HP, preLevelMetascore, preLevelMetascoreCastle,
                m_floorDamageTracker.PlayerDamageAttacks, m_floorDamageTracker.PlayerDamageSkills,
                m_floorDamageTracker.SummonDamage, m_floorDamageTracker.EnemyDamageBoss, m_floorDamageTracker.EnemyDamageBase,
                m_floorFramerateTracker.MinFramerate, m_floorFramerateTracker.MaxFramerate, m_floorFramerateTracker.AvgFramerate, m_floorFramerateTracker.MedFramerate);

            ResetFloorDamageTracker();
            m_floorFramerateTracker.Reset();

            // Example: on floor 2 this requests floor 3, which later makes StartFloorIntro play
            // the entrance VFX because the index is not 0.
            GoToFloor(m_currentLevel.CurrentFloorIndex + 1);
        }

        /// <summary>
        /// Restarts the level from floor 0 with the launch seed. Unlike GoToNextFloor, it sends no
        /// floor-end event and does not reset the framerate tracker.
        /// </summary>
        public void RetryLevel()
        {
            SetRNGSeeds();
            WelroLorSystem.Instance.OnRetry();
            GoToFloor( 0 );

            m_3C.RetryLevel();
            m_UI.ResetGameUI();

            ResetFloorDamageTracker();
        }

        /// <summary>
        /// Order matters: pause and store the index before starting the fade, because the fade's
        /// callbacks read m_nextFloorIndexToLoad and call ResumeGame.
        /// </summary>
        private void GoToFloor( int floorIndex )
        {
            m_UI.SetDungeonFloor(floorIndex);
            SetSignal( GameSignals.PauseGame);
            PauseGame();
            m_nextFloorIndexToLoad = floorIndex;
            StartFade( ref m_loadFloorFadeData );
        }

        /// <summary>
        /// Hides the game UI and disables the back button. They come back through IntroComplete
        /// after ExitBossIntro's fade.
        /// </summary>
        public void StartBossIntroCamera()
        {
            m_UI.HideGameUI();
            m_3C.StartBossIntro();

            // Disable the android's back button
            MainProcess.Instance.AndroidBackButton.enabled = false;
        }

        public void ExitBossIntro()
        {
            StartFade( ref m_bossIntroFadeData );
        }

        /// <summary>
        /// Ends the level. The floor-end event here reports m_nextFloorIndexToLoad, the last floor
        /// requested through GoToFloor, then resets the trackers and sends a level-end event with
        /// the same pre-level values.
        /// </summary>
        public void LevelComplete( ITrackedObject lastTrackedObject)
        {
            m_UI.ShowVictoryUI();
            SetSignal(GameSignals.PrepareEndGame);
            WelroLorSystem.Instance.DropManager.OnLevelComplete(lastTrackedObject);
            WelroLorSystem.Instance.DropManager.StartCollectingWithTransform(WelroLorEntitiesManager.Instance.HumanPlayer.transform);

            // Floor end & level end analytics
            HumanGamePlayer humanPlayer = WelroLorEntitiesManager.Instance.HumanPlayer;
            var playerWeapon = humanPlayer.EquipmentComponent.GearEquipment[GearSlot.MainHand];
            var playstyle = GearSystemData.GetPlaystyleFromGearType(playerWeapon.EquipmentType);
            float playerHealthFactor = humanPlayer.CurrentStats.HP / humanPlayer.BaseStats.HP;

            var miPlayerProfile = MightyGlobalData.Instance.PlayerProfile;
            int preLevelMetascore = (int)miPlayerProfile.Metascore;
            int preLevelMetascoreCastle = (int)miPlayerProfile.GetMetascore(CurrentLevel.CastleElement, CurrentLevel.CastleElementalReduction);

            MightyTrackingManager.FloorEndEvent(m_currentLevel.QuestId, playstyle, m_gameMode, m_nextFloorIndexToLoad,
                playerHealthFactor, (int)humanPlayer.BaseStats.HP, preLevelMetascore, preLevelMetascoreCastle,
                m_floorDamageTracker.PlayerDamageAttacks, m_floorDamageTracker.PlayerDamageSkills,
                m_floorDamageTracker.SummonDamage, m_floorDamageTracker.EnemyDamageBoss, m_floorDamageTracker.EnemyDamageBase,
                m_floorFramerateTracker.MinFramerate, m_floorFramerateTracker.MaxFramerate, m_floorFramerateTracker.AvgFramerate, m_floorFramerateTracker.MedFramerate);

            ResetFloorDamageTracker();
            m_floorFramerateTracker.Reset();

            MightyTrackingManager.LevelEndEvent(m_currentLevel.QuestId, playstyle, m_gameMode, playerHealthFactor, (int)humanPlayer.BaseStats.HP, preLevelMetascore, preLevelMetascoreCastle);
        }

        public void StartOutro( bool isVictoryOutro = true)
        {
            m_3C.StartOutro(isVictoryOutro);
        }

        /// <summary>
        /// Leaves straight away. The drop collection, reward pack and save done in OnGameComplete
        /// are skipped here.
        /// </summary>
        public void LeaveGame()
        {
            QuitGame();
        }

        public void OnGameComplete()
        {
            // Add any reward pack that may be left and save
            WelroLorSystem.Instance.DropManager.ForceCollectDrops();
            // An empty reward pack is not added to the profile. The profile is saved in either
            // case.
            if (!WelroLorSystem.Instance.RewardPack.IsEmpty)
            {
                MightyGlobalData.Instance.PlayerProfile.RewardPacks.Add(WelroLorSystem.Instance.RewardPack);
            }
            SaveManager.Instance.Save(MightyGlobalData.Instance.PlayerProfile, true);

            QuitGame();
        }

        private void QuitGame()
        {
            // Clears the reward pack's watchers before the menu transition starts.
            m_gameSystem.RewardPack.ClearWatchers();
            MainProcess.Instance.StartTransitionGameplayToMenu();
        }

        // callbacks
        private void LoadFloorFadeInComplete()
        {  
            // Runs once the screen is covered. Systems are told before the level switches floors,
            // the 3C is told after, and only then is time resumed.
            m_gameSystem.OnBeforeLoadingFloor();
            m_3C.OnBeforeLoadingFloor();
            m_currentLevel.GoToFloor( m_nextFloorIndexToLoad);

            m_3C.OnFloorLoaded();

            ResumeGame();

            // Floor 0 plays the UI floor intro. Later floors go straight to IntroComplete, which
            // restores UI, input and the back button.
            if(m_nextFloorIndexToLoad == 0)
            {
                m_UI.StartFloorIntro();
            }
            else
            {
                IntroComplete();
            }
        }

        private void LoadFloorFreezeComplete()
        {
            StartFloorIntro();
        }

        private void LoadInitialFloorFreezeComplete()
        {
            StartInitialFloorIntro();
        }

        /// <summary>
        /// Runs only for the first load. It sets the dungeon name when a quest is known, sends the
        /// level-launch event, starts both the UI and the camera intro, and starts the main music.
        /// </summary>
        protected void StartInitialFloorIntro()
        {
            // Update the UI dungeon name
            if (MightyGlobalData.Instance.CurrentLevelDesc != null && null != MightyGlobalData.Instance.CurrentLevelDesc.Quest)
            {
                m_UI.SetDungeonName(MightyGlobalData.Instance.CurrentLevelDesc.Quest.NameLocalizationId);
            }

            //VForTracking
            HumanGamePlayer humanPlayer = WelroLorEntitiesManager.Instance.HumanPlayer;
            var playerWeapon = humanPlayer.EquipmentComponent.GearEquipment[GearSlot.MainHand];
            var playstyle = GearSystemData.GetPlaystyleFromGearType(playerWeapon.EquipmentType);
            var miPlayerProfile = MightyGlobalData.Instance.PlayerProfile;
            int preLevelMetascore = (int)miPlayerProfile.Metascore;
            int preLevelMetascoreCastle = (int)miPlayerProfile.GetMetascore(CurrentLevel.CastleElement, CurrentLevel.CastleElementalReduction);
            MightyTrackingManager.LevelLaunchEvent(m_currentLevel.QuestId, playstyle, m_gameMode, (int)humanPlayer.BaseStats.HP, preLevelMetascore, preLevelMetascoreCastle);                                                                                       

            m_UI.StartFloorIntro();
            StartFloorIntro();

            DungeonAudio.PlayMainMusic();
        }

        protected void StartFloorIntro()
        {
            // True only for floor 0. In that case the entrance VFX is skipped, and the 3C is told
            // this is the start of the level.
            bool isLevelStart = m_nextFloorIndexToLoad == 0;
            m_3C.StartIntro( isLevelStart );

            if( !isLevelStart )
            {
                m_currentLevel.FloorEntranceVfx.ActivateVFX();
            }

            //VForTracking
            HumanGamePlayer humanPlayer = WelroLorEntitiesManager.Instance.HumanPlayer;
            var playerWeapon = humanPlayer.EquipmentComponent.GearEquipment[GearSlot.MainHand];
            var playstyle = GearSystemData.GetPlaystyleFromGearType(playerWeapon.EquipmentType);
            float playerHealthFactor = humanPlayer.CurrentStats.HP / humanPlayer.BaseStats.HP;
            var miPlayerProfile = MightyGlobalData.Instance.PlayerProfile;
            int preLevelMetascore = (int)miPlayerProfile.Metascore;
            int preLevelMetascoreCastle = (int)miPlayerProfile.GetMetascore(CurrentLevel.CastleElement, CurrentLevel.CastleElementalReduction);
            MightyTrackingManager.FloorStartEvent(m_currentLevel.QuestId, playstyle, m_gameMode, m_nextFloorIndexToLoad, playerHealthFactor,
                (int)humanPlayer.BaseStats.HP, preLevelMetascore, preLevelMetascoreCastle);
        }

        /// <summary>
        /// Shared end point for the intro paths. Floor 0 sends PrepareGame and later floors send
        /// ResumeGame, based on the level's own CurrentFloorIndex.
        /// </summary>
        private void IntroComplete()
        {
            m_UI.ShowGameUI();
            m_3C.StartGame();

            if (m_currentLevel.CurrentFloorIndex == 0)
            {
                SetSignal(GameSignals.PrepareGame);
            }
            else
            {
                SetSignal(GameSignals.ResumeGame);
            }

            // Re-enable the android's back button
            MainProcess.Instance.AndroidBackButton.enabled = true;
            // While playing, the back button opens the pause screen. Pause and revive clear this
            // callback, and StopPauseScreen and StopRevive set it again.
            MainProcess.Instance.AndroidBackButton.Callback = StartPauseScreen;
        }

        /// <summary>
        /// Pauses for the revive prompt and clears the back-button callback, so the prompt is left
        /// only through RevivePlayer.
        /// </summary>
        public void StartRevive()
        {
            SetSignal( GameSignals.PauseGame);
            m_UI.StartRevive();
            PauseGame();

            // Disable the android's back buttons
            MainProcess.Instance.AndroidBackButton.Callback = null;
        }

        private void StopRevive()
        {
            m_UI.ShowGameUI();
            ResumeGame();

            // Re-enable the android's back button
            MainProcess.Instance.AndroidBackButton.Callback = StartPauseScreen;
        }
        
        /// <summary>
        /// Order: resume the state machine, restore UI, time and the back button, then revive the
        /// player, then record the revive. The revive event always reports 0 for its third
        /// argument.
        /// </summary>
        public void RevivePlayer()
        {
            SetSignal(GameSignals.ResumeGame);
            StopRevive();
            m_3C.RevivePlayer();

            // Analytics
            MightyGlobalData.Instance.ProgressionMonitor.NotifyProgression(TrackedProgressionValue.ReviveUsed, null, false);

            HumanGamePlayer humanPlayer = WelroLorEntitiesManager.Instance.HumanPlayer;
            //VForTracking
            var playerWeapon = humanPlayer.EquipmentComponent.GearEquipment[GearSlot.MainHand];
            var playstyle = GearSystemData.GetPlaystyleFromGearType(playerWeapon.EquipmentType);
            var miPlayerProfile = MightyGlobalData.Instance.PlayerProfile;
            int preLevelMetascore = (int)miPlayerProfile.Metascore;
            int preLevelMetascoreCastle = (int)miPlayerProfile.GetMetascore(CurrentLevel.CastleElement, CurrentLevel.CastleElementalReduction);
            MightyTrackingManager.ReviveEvent(m_currentLevel.QuestId, m_nextFloorIndexToLoad, 0,
                playstyle, m_gameMode, (int)humanPlayer.BaseStats.HP, preLevelMetascore, preLevelMetascoreCastle);
        }

        /// <summary>
        /// Sets the back-button callback to null while paused; it is set again in StopPauseScreen.
        /// </summary>
        public void StartPauseScreen()
        {
            SetSignal( GameSignals.PauseGame);
            m_UI.StartPause();
            PauseGame();

            // Disable the android's back buttons
            MainProcess.Instance.AndroidBackButton.Callback = null;
        }

        public void StopPauseScreen()
        {
            SetSignal(GameSignals.ResumeGame);
            m_UI.ShowGameUI();
            ResumeGame();

            // Re-enable the android's back button
            MainProcess.Instance.AndroidBackButton.Callback = StartPauseScreen;
        }

        public void StopIntroSequence()
        {
            StartFade( ref m_postIntroFadeData );
        }

        public MightyRoom GetRoom( int roomIndex )
        {
            return m_currentLevel.GetRoomByIndex( roomIndex );
        }

        /// <summary>
        /// Damage is rounded up before it is added, so 12.2 counts as 13 and 0.1 counts as 1.
        /// Source types not listed below are ignored.
        /// </summary>
        public void TrackDamage(MightyActionTrackingMarkers actionTrackingMarkers, float damage)
        {
            int intDamageValue = Mathf.CeilToInt(damage);
            switch ( actionTrackingMarkers.SourceType )
            {
                case MightyActionTrackingSourceType.BaseEnemy:
                    // m_floorDamageTracker is a struct field, so these compound assignments change
                    // the stored value in place. A local copy would not keep them.
                    m_floorDamageTracker.EnemyDamageBase += intDamageValue;
                    break;
                case MightyActionTrackingSourceType.Boss:
                    m_floorDamageTracker.EnemyDamageBoss += intDamageValue;
                    break;
                case MightyActionTrackingSourceType.Summon:
                    m_floorDamageTracker.SummonDamage += intDamageValue;
                    break;
                case MightyActionTrackingSourceType.Player:
                    if (actionTrackingMarkers.IsSkill)
                    {
                        m_floorDamageTracker.PlayerDamageSkills += intDamageValue;
                    }
                    else
                    {
                        m_floorDamageTracker.PlayerDamageAttacks += intDamageValue;
                    }
                    break;
            }
        }

        /// <summary>
        /// Zeroes every counter so each floor-end event reports only that floor's damage.
        /// </summary>
        private void ResetFloorDamageTracker()
        {
            m_floorDamageTracker.EnemyDamageBase = 0;
            m_floorDamageTracker.EnemyDamageBoss = 0;
            m_floorDamageTracker.SummonDamage = 0;
            m_floorDamageTracker.PlayerDamageAttacks = 0;
            m_floorDamageTracker.PlayerDamageSkills = 0;
        }

        /// <summary>
        /// Measures framerate in windows of at least one unscaled second. Each window adds one
        /// sample to the min, max and average and one count to a 31-bucket histogram used for the
        /// median.
        /// </summary>
        private class FloorFramerateTracker
        {
            private const float SAMPLE_DURATION = 1.0f;
            private float currentSampleDuration;
            private int currentSampleFrameCount;
            private float minFramerate = float.MaxValue;
            private float maxFramerate;
            private float totalFramerate;
            private int totalSamples;
            /// <summary>
            /// Bucket i counts samples whose whole framerate is i. Bucket 30 also holds every
            /// sample at 30 fps or more.
            /// </summary>
            private int[] samplesPerFramerate = new int[31];

            public float MinFramerate { get { return minFramerate; } }
            public float MaxFramerate { get { return maxFramerate; } }
            /// <summary>
            /// Float division. With no samples yet, 0 / 0 gives NaN.
            /// </summary>
            public float AvgFramerate { get { return totalFramerate / totalSamples; } }
            /// <summary>
            /// Returns the bucket where the running count first reaches half the samples, using
            /// integer division. Example: 5 samples in buckets 20, 25, 30, 30, 30 gives a threshold
            /// of 2, reached at bucket 25. With no samples the threshold is 0, so 0 is returned.
            /// </summary>
            public float MedFramerate
            {
                get
                {
                    int samplesCount = 0;

                    for (int i = 0; i < samplesPerFramerate.Length; ++i)
                    {
                        samplesCount += samplesPerFramerate[i];
                        if (samplesCount >= totalSamples / 2)
                        {
                            return i;
                        }
                    }

                    return -1.0f; // Error, should not occur
                }
            }

            /// <summary>
            /// Also discards the partly filled window, so the next sample starts from a clean
            /// second.
            /// </summary>
            public void Reset()
            {
                currentSampleDuration = 0.0f;
                currentSampleFrameCount = 0;
                for (int i = 0; i < samplesPerFramerate.Length; ++i)
                {
                    samplesPerFramerate[i] = 0;
                }
                minFramerate = float.MaxValue;
                maxFramerate = 0.0f;
                totalFramerate = 0.0f;
                totalSamples = 0;
            }

            /// <summary>
            /// Called every frame, paused or not. Unscaled time keeps sampling even when the time
            /// scale is zero.
            /// </summary>
            public void OnUpdate()
            {
                // Update samples
                ++currentSampleFrameCount;
                currentSampleDuration += Time.unscaledDeltaTime;
                if (currentSampleDuration >= SAMPLE_DURATION)
                {
                    // Example: 45 frames over 1.02 s gives about 44.1 fps. That lands in bucket
                    // 30, min(30, 44), while the exact 44.1 feeds the min, max and average.
                    float framerate = currentSampleFrameCount / currentSampleDuration;
                    int index = System.Math.Min(samplesPerFramerate.Length - 1, (int)framerate);
                    samplesPerFramerate[index] += 1;
                    minFramerate = System.Math.Min(minFramerate, framerate);
                    maxFramerate = System.Math.Max(maxFramerate, framerate);
                    totalFramerate += framerate;
                    ++totalSamples;

                    currentSampleDuration = 0.0f;
                    currentSampleFrameCount = 0;
                }
            }
        }

        /// <summary>
        /// A value type held in a field and mutated in place. Counters start at zero and are reset
        /// after every floor-end report.
        /// </summary>
        private struct FloorDamageTracker
        {
            public int PlayerDamageAttacks;
            public int PlayerDamageSkills;
            public int SummonDamage;
            public int EnemyDamageBase;
            public int EnemyDamageBoss;
        }
    }
}
