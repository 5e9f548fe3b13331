/*
 * Drives the main menu scene: the header counters, the 3D hero, the castle map, the footer
 * sections and the back history are all refreshed from the global player profile. Navigation works
 * by firing one trigger string on every menu animator; that string becomes m_currentState, and
 * each animator's StateCompleteNotifier reports back when it reaches a state. Only once every
 * animator has reported the current state does its handler run, and the handler then refreshes the
 * UI and sets the rotation target. HistoryPush and HistoryPop keep a stack of back actions shared
 * by the on-screen back button and the Android back button. Awake builds the references and the
 * handler wiring, and Start then needs the global data, fade overlay and story data to exist.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rendavio;
using UnityEngine.UI;

namespace WelroLor
{
    /// <summary>
    /// Main Menu scene script.
    /// </summary>
    [RequireComponent(typeof(MenuTouchZone))]
    public sealed class MightyMenuSystem : SingletonMonoBehaviour<MightyMenuSystem>
    {

        /// <summary>
        /// Trigger strings passed to OnFooterButtonReleased and ShowMenuFromFooterButton. They
        /// equal the matching MenuStateNames values, so the trigger stored as m_currentState is the
        /// state name that CheckStateCalledCounter then waits for.
        /// </summary>
        public static class FooterButtons
        {
            public const string Home = "Home";
            public const string Quest = "Quest";
            public const string Hero = "Hero";
            public const string Shop = "Shop";
            public const string Guild = "Guild";
            public const string More = "More";
        }

        /// <summary>
        /// Animator state names matched against StateCompleteNotifier.StateName in
        /// SetStateCompleteNotifiers. A trigger produces a completion handler only if its string
        /// equals one of the names handled there.
        /// </summary>
        public static class MenuStateNames
        {
            public const string Home = "Home";
            public const string Quest = "Quest";
            public const string Hero = "Hero";
            public const string Equip = "Equip";
            public const string Shop = "Shop";
            public const string Guild = "Guild";
            public const string More = "More";
            /// <summary>
            /// SetStateCompleteNotifiers has no case for this name, so after GoFromEquipToHero sets
            /// it as the current state, none of the state-complete handlers passes the
            /// m_currentState check.
            /// </summary>
            public const string FromEquipToHero = "BackToHero";

            public const string DropOpening_Start = "DropOpening_Start"; 
            public const string DropOpening_ZoomOnChest = "DropOpening_ZoomOnChest"; 
            public const string DropOpening_PlaceForOpening = "DropOpening_PlaceForOpening"; 
            public const string DropOpening_UnzoomFromChest = "DropOpening_UnzoomFromChest"; 
            public const string DropOpening_MoveToVictory = "DropOpening_MoveToVictory"; 
            public const string DropOpening_Final = "DropOpening_Final"; 
        }

#region Constants

        private const string c_betterMarkerBumpAnimationTrigger = "GoodStat";

        /// <summary>
        /// Same string as MenuStateNames.Equip, so the trigger fired by GoToEquipmentScreen
        /// completes through OnEquipStateComplete.
        /// </summary>
        public const string c_equipmentTrigger = "Equip";

		private const string c_noWeaponEquippedErrorMessage = "No weapon equipped!";
		private const string c_stashFullErrorMessage = "Your stash is full!";

#endregion // Constants

#region Serialized Fields

        [Header("Cameras")]
        [SerializeField]
        private Camera m_menuCameraUI;

        /// <summary>
        /// Counts how many animators have reported completing m_currentState. Only
        /// SetTriggerOnAnimators sets it back to zero.
        /// </summary>
        private int m_stateCompleteCalled = 0;
        [Header("Menu animation")]
        [SerializeField]
        private List<Animator> m_menuAnimators = new List<Animator>();

        /// <summary>
        /// Holds the last trigger set on the animators. Completion reports for any other state name
        /// are ignored by CheckStateCalledCounter.
        /// </summary>
        private string m_currentState = MenuStateNames.Home;

        [Header("Error Popup")]
        [SerializeField]
        private MightyErrorPopup m_errorPopup;

        [Header("Warning Popup")]
        [SerializeField]
        private MenuMetascoreWarningPopup m_metascoreWarningPopup;

        private FadeOverlay m_fadeOverlay;

        private FadeData m_fadeStartQuest;

        [Header("Header refs")]
        [SerializeField]
        private Text m_GoldText;

        [SerializeField]
        private NumberFormatter.NumberFormat m_goldTextFormat = NumberFormatter.NumberFormat.BigNumber;

        [SerializeField]
        private Text m_GemsText;

        [SerializeField]
        private NumberFormatter.NumberFormat m_gemsTextFormat = NumberFormatter.NumberFormat.BigNumber;

        [SerializeField]
        private Text m_PlayerLevelText;

        /// <summary>
        /// Formatted with the ushort level through string.Format, so level 7 gives
        /// "&lt;size=32&gt;Lv&lt;/size&gt;&lt;size=43&gt;7&lt;/size&gt;". A value set in the scene
        /// replaces this default.
        /// </summary>
        [SerializeField]
        private String m_playerLevelTextFormat = "<size="+LEVEL_TEXT_DESCRIPTION_SIZE+">Lv</size><size="+LEVEL_TEXT_NUMBER_SIZE+">{0:D}</size>";

        //Yes those are flat dirty...
        const string LEVEL_TEXT_NUMBER_SIZE= "43"; 
        const string LEVEL_TEXT_DESCRIPTION_SIZE= "32";

        [SerializeField]
        private Image m_XpBarFill;

        [SerializeField]
        private Text m_metascoreText;

        [SerializeField]
        private NumberFormatter.NumberFormat m_metascoreTextFormat = NumberFormatter.NumberFormat.Separators;

        [Header("Player 3D")]
        [SerializeField]
        private GameObject m_playerGameObject;

        [SerializeField]
        private Transform m_playerBaseSpot;

        [SerializeField]
        private MightyRotationController m_rotationController = new MightyRotationController();

        /// <summary>
        /// Taken from m_playerGameObject in Awake, or added to it if it has none, and advanced each
        /// frame by Update.
        /// </summary>
        private MenuCharacter m_player;

        [Header("Better Markers")]
        [SerializeField]
        private RectTransform m_heroButtonBetterMarker;

        [SerializeField]
        private GameObject m_betterMarkerPrefab;

        /// <summary>
        /// Instance of m_betterMarkerPrefab created in Awake and stretched over
        /// m_heroButtonBetterMarker. UpdateHeroButtonBetterMarker toggles it.
        /// </summary>
        private GameObject m_heroBetterMarker;

        /// <summary>
        /// Set by UnlockLevelUpRewards and cleared by ConsumeSkillUnlockedMarker. While it is true,
        /// the hero marker stays lit even when there is no better gear.
        /// </summary>
        private bool m_hasUnlockedSkill = false;

        private MenuTouchZone m_scrollZone;

        [Header("Player stats")]
        public ListGearStatsUiDescription GearStatsUiDescriptionList = new ListGearStatsUiDescription();

        /// <summary>
        /// Each listener is called with the shared m_playerStats instance after every equipment
        /// recompute. Because this is a set, adding an equal delegate twice keeps only one entry.
        /// </summary>
        public HashSet<Action<StatsComponent>> PlayerStatsListeners = new HashSet<Action<StatsComponent>>();

        /// <summary>
        /// Sum of the stats of all equipped gear, rebuilt in place by UpdatePlayerEquipment, so
        /// listeners holding this reference see every later update.
        /// </summary>
        private StatsComponent m_playerStats = new StatsComponent();

        [Header("Castles canvas")]
        [SerializeField]
        private GameObject m_castles;

        /// <summary>
        /// Filled in Awake from the MenuCastle components under m_castles. ShowQuestSelection
        /// searches it.
        /// </summary>
        private MenuCastle[] m_menuCastles;

        [SerializeField]
        private GameObject m_castleCanvas;

        [SerializeField]
        private GameObject m_levelSelectionCanvas;

        [Header("Level ups")]
        [SerializeField]
        private LevelUpPopup m_levelUpPopup;

        /// <summary>
        /// Shows the level-up popup with an ever-rising local counter and a no-op close callback.
        /// The first call shows level 2, because m_fakeLevel starts at 1. The profile is not
        /// touched.
        /// </summary>
        public void TestLevelUp()
        {
            m_fakeLevel++;
            LevelUpPopup.ShowPopup(m_fakeLevel, () => {} );
        }

        private uint m_fakeLevel = 1;
        
        private MightyLevelUpManager m_levelUpManager;
        public MightyLevelUpManager LevelUpManager { get { return m_levelUpManager; } }

        [SerializeField]
        private MightyLevelUpsData m_levelUpsData;

        [Header("Level complete UI")]
        [SerializeField]
        private LevelCompleteUI m_levelCompleteUI;

        private MenuAudio m_menuAudio;



        [Header("History")]
        [SerializeField]
        private GameObject m_backButton;

        /// <summary>
        /// Wraps HistoryPop. HistoryPush installs it as the Android back callback, and HistoryPop
        /// removes it when the stack empties.
        /// </summary>
        private AndroidBackButtonCallback m_androidCallback;

        /// <summary>
        /// Back action for the Quest section: going back returns to Home.
        /// </summary>
        private HistoryCallback m_sectionHistoryCallback;

        /// <summary>
        /// Back action pushed by ShowQuestSelection: it hides the quest menu and re-enables map
        /// scrolling.
        /// </summary>
        private HistoryCallback m_questSelectionHistoryCallback;

        /// <summary>
        /// Stack of back actions. HistoryPush truncates the stack to the given HistoryLevel before
        /// appending, so a level works as a stack depth.
        /// </summary>
        private List<HistoryCallback> m_historyCallbacks = new List<HistoryCallback>(5);



        [Header("Mail")]
        [SerializeField]
        private GameObject m_mailButton;

        

        [Header("Sell/Recycle")]
        [SerializeField]
        private GearSellPopupUI m_gearSellPopupUI;
        public GearSellPopupUI GearSellPopupUI { get { return m_gearSellPopupUI; } }

        [SerializeField]
        private GearRecycledPopupUI m_gearRecycledPopupUI;
        public GearRecycledPopupUI GearRecycledPopupUI { get { return m_gearRecycledPopupUI; } }

        [SerializeField]
        private RecycleDropManager m_recycleDropManager = new RecycleDropManager();
        public RecycleDropManager RecycleDropManager { get { return m_recycleDropManager; } }

        [Header("Gacha")]
        [SerializeField]
        private GachaManager m_gachaManager;

        [Header("Currency sprites")]
        [SerializeField]
        private Sprite m_softCurrencyTexture;

        [SerializeField]
        private Sprite m_hardCurrencyTexture;

        [SerializeField]
        private Sprite m_hardGachaKeyTexture;

        [SerializeField]
        private Sprite m_eventGachaKeyTexture;

        [SerializeField]
        private Sprite m_guildGachaKeyTexture;

        [Header("Shop")]
        [SerializeField]
        private PurchaseInfoPopup m_purchaseInfoPopup;

        [Header("UI References")]
        [SerializeField]
        private MenuEquipmentList m_equipmentList;
        public MenuEquipmentList EquipmentPage { get { return m_equipmentList; } }

        [Header("Unclassified")]

        [SerializeField]
        private CanvasGroup m_UICanvasGroup;

        [SerializeField]
        private MenuDailyQuest m_DailyQuestMenu;

        [SerializeField]
        private StoryObjectiveTooltip m_tooltip;

        [SerializeField]
        private MightyMetagame m_mightyMetagame;


        // references

        public Camera MenuCameraUI { get { return m_menuCameraUI; } }

        public MightyErrorPopup ErrorPopup { get { return m_errorPopup; } }

        public FadeOverlay FadeOverlay { get { return m_fadeOverlay; } }

        public MenuCharacter Player { get { return m_player; } }

        public bool HasUnlockedSkill { get { return m_hasUnlockedSkill; } }

        public MenuTouchZone MenuTouchZone { get { return m_scrollZone; } }

        public MenuCastle[] MenuCastles { get { return m_menuCastles; } }

        public GameObject CastleCanvas { get { return m_castleCanvas; } }

        public GameObject LevelSelectionCanvas { get { return m_levelSelectionCanvas; } }

        public StatsComponent PlayerStats { get { return m_playerStats; } }

        public LevelUpPopup LevelUpPopup { get { return m_levelUpPopup; } }

        public LevelCompleteUI LevelCompleteUI { get { return m_levelCompleteUI; } }

        public MenuAudio MainMenuAudio { get { return m_menuAudio; } }

        public GachaManager GachaManager { get { return m_gachaManager; } }

        public Sprite SoftCurrencyTexture { get { return m_softCurrencyTexture; } }

        public Sprite HardCurrencyTexture { get { return m_hardCurrencyTexture; } }

        public Sprite HardGachaKeyTexture { get { return m_hardGachaKeyTexture; } }

        public Sprite EventGachaKeyTexture { get { return m_eventGachaKeyTexture; } }

        public Sprite GuildGachaKeyTexture { get { return m_guildGachaKeyTexture; } }

        public MenuHero HeroPage { get { return m_menuHero; } }

        private MenuHero m_menuHero;

        /// <summary>
        /// Pages register themselves through these setters. HeroPage stays null until this is
        /// called; ShowMenuFromFooterButton checks for that, while GoToEquipmentScreen,
        /// GoFromEquipToHero, OnHeroStateComplete and ConsumeSkillUnlockedMarker use the page
        /// directly.
        /// </summary>
        public void RegisterHeroPage(MenuHero page)
        {
            m_menuHero = page;
        }

        public GuildMenu GuildMenu { get { return m_guildMenu; } }

        private GuildMenu m_guildMenu;

        /// <summary>
        /// ShowMenuFromFooterButton calls into m_guildMenu for every trigger without a null check,
        /// so a guild page has to be registered before any footer navigation.
        /// </summary>
        public void RegisterGuildPage(GuildMenu page)
        {
            m_guildMenu = page;
        }

        public MenuShop MenuShop { get { return m_menuShop; } }

        private MenuShop m_menuShop;

        /// <summary>
        /// Used by ShowShopUI and HideShopUI. ShowMenuFromFooterButton hides the shop for every
        /// trigger other than Shop.
        /// </summary>
        public void RegisterMenuShop(MenuShop shop)
        {
            m_menuShop = shop;
        }

#endregion // Serialized Fields

#region Core methods

        private MightyMenuSystem()
        {
        }

        /// <summary>
        /// Full refresh of the header, the hero's gear and stats, the castle visibility and the
        /// mail button. Each state-complete handler and the final drop-opening step call it.
        /// </summary>
        public void UpdateFromPlayerProfile()
        {
            UpdateCurrencyUI();
            UpdateExperienceUI();
            UpdateMetascoreUI();
            UpdatePlayerEquipment();

            UpdateCastleUI();

            UpdateMailUI();
        }

        /// <summary>
        /// An equipment change only affects the metascore label, the hero model, the better marker
        /// and the stats, so currency, XP, castles and mail are not refreshed here.
        /// </summary>
        public void OnPlayerEquipmentChanged()
        {
            UpdateMetascoreUI();
            UpdatePlayerEquipment();
        }

        /// <summary>
        /// Copies the equipped gear out of the stash and dresses the 3D character with it. It then
        /// recomputes m_playerStats from zero by summing each equipped piece and notifies
        /// PlayerStatsListeners.
        /// </summary>
        public void UpdatePlayerEquipment()
        {
            Gear[] gears;
            var stash = MightyGlobalData.Instance.PlayerProfile.Stash;
            stash.CloneEquippedStuff(out gears);

            m_player.EquipStuff(gears);
            UpdateHeroButtonBetterMarker();

            // The stats are cleared first because AddInPlace accumulates. Without the reset, every
            // refresh would add the gear stats on top of the previous total.
            m_playerStats.Reset();
            for (int i = 0; i < gears.Length; i++)
            {
                // Empty slots are skipped. With only a main hand equipped, the total is just that
                // weapon's stats after its scores are updated.
                if (gears[i] != null)
                {
                    gears[i].UpdateGearScores();
                    m_playerStats.AddInPlace(gears[i].Stats);
                }
            }

            OnPlayerStatsUpdated();
        }

        /// <summary>
        /// Iterates the HashSet directly, so a listener that adds or removes listeners while being
        /// called would invalidate the enumeration.
        /// </summary>
        void OnPlayerStatsUpdated()
        {
            foreach(var listener in PlayerStatsListeners)
            {
                listener(m_playerStats);
            }
        }

		void UpdateHeroButtonBetterMarker()
		{
            var playerProfile = MightyGlobalData.Instance.PlayerProfile;
            var stash = playerProfile.Stash;

			// The marker shows if the stash reports better unequipped gear or a skill was unlocked
			// by a level-up. It is hidden only when neither holds.
			if (stash.HasAnyBetterUnequippedGear() || m_hasUnlockedSkill)
            {
				m_heroBetterMarker.gameObject.SetActive(true);
			}
            else
            {
				m_heroBetterMarker.gameObject.SetActive(false);
			}
		}

        /// <summary>
        /// Shows the metascore previewed for an element and reduction factor, rounded to the
        /// nearest whole number. The label uses a fixed color when the preview equals the stored
        /// metascore and red when the preview differs from it.
        /// </summary>
        public void UpdateMetascoreUI(GearElement element = GearElement.Neutral, float elementalReduction = 1)
        {
            var playerProfile = MightyGlobalData.Instance.PlayerProfile;
            float metascorePreview = playerProfile.GetMetascore(element, elementalReduction);
            float metascore = playerProfile.Metascore;
            // The preview is rounded before formatting, so 1234.6 displays as 1235. The color test
            // still compares the unrounded floats.
            uint metascoreRounded = (uint)Mathf.RoundToInt(metascorePreview);
            m_metascoreText.text = NumberFormatter.Format(metascoreRounded, m_metascoreTextFormat);
            m_metascoreText.color = (metascore == metascorePreview ? new Color(1f, 0.74509805f, 0.27058825f) : Color.red);
        }

        public void UpdateExperienceUI()
        {
            MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
            uint currentXp     = playerProfile.Experience.CurrentExperience;
            uint maxXp         = playerProfile.Experience.ExperienceToNextLevel;
            ushort currentLevel = playerProfile.Experience.CurrentLevel;

            UpdateExperienceCounter(currentXp, maxXp);
            UpdatePlayerLevelText(currentLevel);
        }

        public void UpdatePlayerLevelText(ushort playerLevel)
        {
            m_PlayerLevelText.text = string.Format(m_playerLevelTextFormat, playerLevel);
        }

        public void UpdateExperienceCounter(uint xp, uint xpToNextLevel)
        {
            // Fill is the fraction of XP toward the next level, for example 250 of 1000 gives
            // 0.25.
            m_XpBarFill.fillAmount = (float) xp / (float) xpToNextLevel;
        }

        public void UpdateCurrencyUI()
        {
            MightyResourcesPack resources = MightyGlobalData.Instance.PlayerProfile.Resources;
            
            uint softCurrency = resources.SoftCurrency;
            uint hardCurrency = resources.HardCurrency;

            UpdateGoldCounter(softCurrency);
            UpdateGemsCounter(hardCurrency);
        }

        /// <summary>
        /// Both counters format through NumberFormatter with the format picked in the inspector.
        /// BigNumber is the default for gold and gems.
        /// </summary>
        public void UpdateGemsCounter(uint gemsCount)
        {
            m_GemsText.text = NumberFormatter.Format(gemsCount, m_gemsTextFormat);
        }

        public void UpdateGoldCounter(uint goldCount)
        {
            string formatted = NumberFormatter.Format(goldCount, m_goldTextFormat);

            m_GoldText.text = formatted;
        }

        public void UpdateMailUI()
        {
            var pp = MightyGlobalData.Instance.PlayerProfile;
            var online = pp.OnlineProfile;

            // With no online profile the mail button is only made non-interactable, and its count
            // label keeps whatever text it had.
            if (null == online)
            {
                m_mailButton.GetComponent<Button>().interactable = false;
            }
            else
            {
                var unreadMail = online.UnreadMessageCount;

                // Zero unread messages clears the label instead of showing "0".
                m_mailButton.GetComponentInChildren<Text>().text = (unreadMail > 0) ? System.Convert.ToString(unreadMail) : string.Empty;
                m_mailButton.GetComponent<Button>().interactable = true;
            }
        }

        /// <summary>
        /// Shows each story castle of the metagame only if the profile has unlocked it, then faces
        /// their billboards toward the camera.
        /// </summary>
        public void UpdateCastleUI()
        {
            var pp = MightyGlobalData.Instance.PlayerProfile;

            var castles = m_mightyMetagame.m_storyCastles;
            for(var i=0;i<castles.Count;++i)
            {
                castles[i].menuCastle.SetVisible(pp.IsStoryCastleUnlocked(castles[i].castleData.CastleId));
            }

            UpdateCastleUI_Billboards();
        }

        public void UpdateCastleUI_Billboards()
        {
            // Uses Camera.main, the camera tagged MainCamera, not m_menuCameraUI.
            Vector3 cameraPosition = Camera.main.transform.position;

            var castles = m_mightyMetagame.m_storyCastles;
            for(var i=0;i<castles.Count;++i)
            {
                castles[i].menuCastle.UpdateBillboards(cameraPosition);
            }
        }

        /// <summary>
        /// Runs before Start: it resolves the components, registers the touch zone and rotation
        /// controller with ControlManager, and wires the animator notifiers. It also builds the
        /// fade data, marker, castle list, history callbacks and level-up manager.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            // Can't guarantee that MainMenu will be a top-level scene, so can't flag it as DontDestroyOnLoad
            m_scrollZone = GetComponent<MenuTouchZone>();

            // The character component is added at runtime when the player object lacks one, so
            // m_player is non-null after Awake.
            m_player = m_playerGameObject.GetComponent<MenuCharacter>();
            if (m_player == null)
            {
                m_player = m_playerGameObject.AddComponent<MenuCharacter>();
            }

            ControlManager.Instance.Initialize();
            ControlManager.Instance.AddControllable(m_scrollZone);
            ControlManager.Instance.AddControllable(m_rotationController);

            // Must run in Awake, before any trigger fires, so that every StateCompleteNotifier
            // already has its handler when the first animator state completes.
            SetStateCompleteNotifiers();

            // Fade used by StartQuest. StartLoadingScene is passed into it, so the Loading scene
            // is requested from within the fade.
            m_fadeStartQuest = new FadeData(0.5f, 0.5f, 0.5f, null, StartLoadingScene, null, null);

            m_heroBetterMarker = Instantiate<GameObject>(m_betterMarkerPrefab);
            // The false argument keeps the prefab's local layout. The anchors and offsets below
            // then stretch the marker to exactly fill the hero button's marker rect.
            m_heroBetterMarker.transform.SetParent(m_heroButtonBetterMarker.transform, false);

            RectTransform heroBetterMarkerPrefabRectTransform = m_heroBetterMarker.GetComponent<RectTransform>();

            heroBetterMarkerPrefabRectTransform.anchorMin = Vector2.zero;
            heroBetterMarkerPrefabRectTransform.anchorMax = Vector2.one;
            heroBetterMarkerPrefabRectTransform.offsetMin = Vector2.zero;
            heroBetterMarkerPrefabRectTransform.offsetMax = Vector2.zero;

            // The marker starts hidden until UpdateHeroButtonBetterMarker evaluates the stash.
            m_heroBetterMarker.SetActive(false);

            m_menuCastles = m_castles.GetComponentsInChildren<MenuCastle>();

            m_sectionHistoryCallback = new HistoryCallback(SectionHistoryCallback);
            m_questSelectionHistoryCallback = new HistoryCallback(QuestSelectionHistoryCallback);

            m_levelUpManager = new MightyLevelUpManager(m_levelUpsData);

            // Mail stays disabled until UpdateMailUI finds an online profile.
            m_mailButton.GetComponent<Button>().interactable = false;
            m_androidCallback = new AndroidBackButtonCallback(HistoryPop);
        }

		#endregion // Core methods

		#region Monobehaviour implementation

		/// <summary>
		/// Order matters here. Story data is initialized and the primary tutorial is started before
		/// castle 0 is checked. The fade overlay is required, and the first profile refresh happens
		/// only after any castle unlock, so the map shows it.
		/// </summary>
		private void Start()
        {

            {
                // Re-enables the Android back button and clears its callback, because StartQuest
                // disables it. HistoryPush installs the menu callback again on the first push.
                AndroidBackButton androidBackButton = MainProcess.Instance.AndroidBackButton;
                androidBackButton.enabled = true;
                androidBackButton.Callback = null;
            }
            
            // make sure game data is initialized
            {
                m_mightyMetagame.InitializeStoryData();
            }

            // ensure basic story data was saved
            // this will also ensure that the first quest is unlocked
            {
                MightyTutorialManager tutorialManager = MightyTutorialManager.Instance;
                if(!tutorialManager.IsPrimaryTutorialCompleted())
                    tutorialManager.StartPrimaryTutorial(false);
            }

			MightyGlobalData globalData = MightyGlobalData.Instance;
			m_fadeOverlay = globalData.FadeOverlay;
			if (null == m_fadeOverlay)
				throw new Exception("No FadeOverlay on globalData!");

			var playerProfile = globalData.PlayerProfile;

			// Ensures a fresh profile can play: castle 0 and its quest 0 on NORMAL are unlocked
			// and the profile is saved, which happens only when castle 0 is still locked.
			CastleData castle0 = globalData.StoryData.GetCastle(0);
			if(!playerProfile.IsStoryCastleUnlocked(castle0.CastleId))
			{
				playerProfile.UnlockStoryCastle(castle0);
                playerProfile.UnlockStoryQuest(castle0.CastleId, StoryCastleDifficulty.NORMAL, 0);
                SaveManager.Instance.Save(playerProfile, true);
			}

            UpdateFromPlayerProfile();
            
            // MenuAudio is fetched here rather than in Awake, so MainMenuAudio is null until Start
            // has run.
            m_menuAudio = MenuAudio.Instance;
            m_menuAudio.PlayMainMusic();
            
            // These UI parts are started explicitly, after the profile refresh, instead of relying
            // on their own Unity Start order.
            m_purchaseInfoPopup.ManualStart();
            m_equipmentList.ManualStart();
            
            TutorialWatcherComponent.OnTutorialMilestoneReached();
        }

        private List<IManualUpdatable> m_manualUpdatables = new List<IManualUpdatable>();
        /// <summary>
        /// Adds an object to the per-frame ManualUpdate list. Null throws, and a duplicate is
        /// logged and ignored, so each object is updated at most once per frame.
        /// </summary>
        public void RegisterUpdatable(IManualUpdatable manualUpdatable)
        {
            if (manualUpdatable == null) { throw new System.ArgumentNullException("manualUpdatable"); }
            if (m_manualUpdatables.Contains(manualUpdatable))
            {
                Debug.LogError("Manual Updatable already registered ! " + manualUpdatable);
                return;
            }
            m_manualUpdatables.Add(manualUpdatable); 
        }
        /// <summary>
        /// Null throws, and an object that is not registered is logged and ignored.
        /// </summary>
        public void UnregisterUpdatable(IManualUpdatable manualUpdatable)
        {
            if (manualUpdatable == null) { throw new System.ArgumentNullException("manualUpdatable"); }
            if (!m_manualUpdatables.Contains(manualUpdatable))
            {
                Debug.LogError("Manual Updatable not registered ! " + manualUpdatable);
                return;
            }
            m_manualUpdatables.Remove(manualUpdatable);
        }

        /// <summary>
        /// Drives the frame in a fixed order: the registered updatables first, then ControlManager
        /// input, the touch zone, the rotation controller and the character.
        /// </summary>
        private void Update()
        { 
            // Iterating backwards lets an updatable unregister itself during its own ManualUpdate
            // without shifting the entries still to be visited.
            for (int i = m_manualUpdatables.Count - 1; i >= 0; i-- )
            {
                m_manualUpdatables[i].ManualUpdate();
            }
            ControlManager.Instance.ManualUpdate();
            m_scrollZone.ManualUpdate();
            m_rotationController.ManualUpdate();
            m_player.ManualUpdate();
        }

#endregion // Monobehaviour implementation

#region Showing menus

        public void SetRotationControllerTarget(MightyRotationController.IMRCTarget target)
        {
            m_rotationController.ControlledTarget = target;
        }

        /// <summary>
        /// Stores the level so that, once the Quest state completes, OnQuestStateComplete can open
        /// its castle, difficulty and briefing. It then navigates as if the Quest footer button was
        /// pressed.
        /// </summary>
        public void ShowStoryQuestBriefing(LevelDescriptor nextLevel)
        {
            m_nextStoryLevel = nextLevel;
            ShowMenuFromFooterButton(FooterButtons.Quest);
        }

        public void ShowQuestSelection(CastleData castleData)
        {
            MenuCastle castle = null;
            // Linear search by reference. If several castles match, the last one wins; if none
            // matches, null is passed on together with the castle data.
            for (int i = 0; i < m_menuCastles.Length; ++i)
            {
                if (m_menuCastles[i].Castle == castleData)
                    castle = m_menuCastles[i];
            }

            // The back action is pushed at depth 1, so it replaces anything above the Campaign
            // entry pushed by the Quest section.
            HistoryPush(HistoryLevel.QuestSelection, m_questSelectionHistoryCallback);
            MenuStoryQuest.Instance.ShowStoryQuestSelection(castle, castleData);
        }

        /// <summary>
        /// Pending briefing target set by ShowStoryQuestBriefing and consumed, then set back to
        /// null, by OnQuestStateComplete.
        /// </summary>
        LevelDescriptor m_nextStoryLevel;

		/// <summary>
		/// Binds each animator's state-complete behaviours to the handler for their state name.
		/// Notifiers with unknown names are left without a handler.
		/// </summary>
		private void SetStateCompleteNotifiers()
		{
			for (int i = 0; i < m_menuAnimators.Count; i++) {
				StateCompleteNotifier[] stateNotifiers = m_menuAnimators [i].GetBehaviours<StateCompleteNotifier> ();

				foreach (StateCompleteNotifier stateNotifier in stateNotifiers) {
					switch (stateNotifier.StateName) {
					case MenuStateNames.Home:
						stateNotifier.StateCompleteFct = OnHomeStateComplete;
						break;
					case MenuStateNames.Quest:
						stateNotifier.StateCompleteFct = OnQuestStateComplete;
						break;
					case MenuStateNames.Hero:
						stateNotifier.StateCompleteFct = OnHeroStateComplete;
						break;
					case MenuStateNames.Equip:
						stateNotifier.StateCompleteFct = OnEquipStateComplete;
						break;
					case MenuStateNames.Shop:
						stateNotifier.StateCompleteFct = OnShopStateComplete;
						break;
					case MenuStateNames.Guild:
						stateNotifier.StateCompleteFct = OnGuildStateComplete;
						break;
					case MenuStateNames.More:
						stateNotifier.StateCompleteFct = OnMoreStateComplete;
						break;

                    case MenuStateNames.DropOpening_Start:
                        stateNotifier.StateCompleteFct = OnMightyDropOpeningStateComplete_Start;
                        break;
                    case MenuStateNames.DropOpening_ZoomOnChest:
                        stateNotifier.StateCompleteFct = OnMightyDropOpeningStateComplete_ZoomOnChest;
                        break;
                    case MenuStateNames.DropOpening_PlaceForOpening:
                        stateNotifier.StateCompleteFct = OnMightyDropOpeningStateComplete_PlaceForOpening;
                        break;
                    case MenuStateNames.DropOpening_UnzoomFromChest:
                        stateNotifier.StateCompleteFct = OnMightyDropOpeningStateComplete_UnzoomFromChest;
                        break;
                    case MenuStateNames.DropOpening_MoveToVictory:
                        stateNotifier.StateCompleteFct = OnMightyDropOpeningStateComplete_MoveToVictory;
                        break;
                    case MenuStateNames.DropOpening_Final:
                        stateNotifier.StateCompleteFct = OnMightyDropOpeningStateComplete_Final;
                        break;

					default:
						break;
					}
				}
			}
		}

        /// <summary>
        /// Each drop-opening step forwards to MightyDropOpening once all animators have completed
        /// that step's state. This only happens if the state was set as m_currentState through
        /// SetTriggerOnAnimators.
        /// </summary>
        void OnMightyDropOpeningStateComplete_Start()
        {
            if (CheckStateCalledCounter(MenuStateNames.DropOpening_Start)) {
                SingletonMonoBehaviour<MightyDropOpening>.Instance.OnCameraAnimatorStateComplete();
            }
        }
        void OnMightyDropOpeningStateComplete_Final()
        {
            if (CheckStateCalledCounter(MenuStateNames.DropOpening_Final)) {
                SingletonMonoBehaviour<MightyDropOpening>.Instance.OnCameraAnimatorStateComplete();
                // The last drop-opening step also refreshes the whole profile UI, since the opened
                // drop can change gear and resources.
                UpdateFromPlayerProfile();                
            }
        }
        void OnMightyDropOpeningStateComplete_MoveToVictory()
        {
            if (CheckStateCalledCounter(MenuStateNames.DropOpening_MoveToVictory)) {
                SingletonMonoBehaviour<MightyDropOpening>.Instance.OnCameraAnimatorStateComplete();
            }
        }
        void OnMightyDropOpeningStateComplete_UnzoomFromChest()
        {
            if (CheckStateCalledCounter(MenuStateNames.DropOpening_UnzoomFromChest)) {
                SingletonMonoBehaviour<MightyDropOpening>.Instance.OnCameraAnimatorStateComplete();
            }
        }
        void OnMightyDropOpeningStateComplete_PlaceForOpening()
        {
            if (CheckStateCalledCounter(MenuStateNames.DropOpening_PlaceForOpening)) {
                SingletonMonoBehaviour<MightyDropOpening>.Instance.OnCameraAnimatorStateComplete();
            }
        }
        void OnMightyDropOpeningStateComplete_ZoomOnChest()
        {
            if (CheckStateCalledCounter(MenuStateNames.DropOpening_ZoomOnChest)) {
                SingletonMonoBehaviour<MightyDropOpening>.Instance.OnCameraAnimatorStateComplete();
            }
        }

        /// <summary>
        /// Puts the character back under its base spot. The false argument keeps its local
        /// position, rotation and scale relative to the new parent.
        /// </summary>
        private void ResetPlayerParentIfNecessary()
        {
            if(m_player.transform.parent != m_playerBaseSpot)
                m_player.transform.SetParent(m_playerBaseSpot, false);
        }

		//Called by the animator notifier when this state has been reached
		public void OnHomeStateComplete()
		{
			// Like every handler below, this body runs only on the report that makes the
			// completion count equal the number of animators.
			if (CheckStateCalledCounter(MenuStateNames.Home))
			{
		        UpdateFromPlayerProfile();
                SetRotationControllerTarget(m_player);
			}
		}
		public void OnQuestStateComplete()
		{
			// Reads the pending briefing level before it is cleared, so the briefing can still
			// open after the castle selection.
			if (CheckStateCalledCounter(MenuStateNames.Quest))
			{
                StoryCastleDifficulty difficulty = StoryCastleDifficulty.NORMAL;
                LevelDescriptor briefingLevel = m_nextStoryLevel;
                if (m_nextStoryLevel != null)
                {
                    // the menu state is about to be change from current to Quest
                    // since we are in Update: m_scrollZone.ManualUpdate(); has already been called
                    // so the process is a little easier with a target on map location
                    ShowQuestSelection(m_nextStoryLevel.CastleData);
                    // The difficulty button shows the pending level's difficulty, and NORMAL when
                    // there is no pending level.
                    difficulty = m_nextStoryLevel.CastleDifficulty;
                    m_nextStoryLevel = null;
                }

                // Re-enables the touch zone that SetTriggerOnAnimators disabled, so the map can
                // scroll once the camera has arrived.
                m_scrollZone.enabled = true;
                SetRotationControllerTarget(null);
				UpdateFromPlayerProfile();
                MenuStoryQuest.Instance.ShowStoryQuestDifficultyButton(difficulty);

                // The requested quest's briefing then opens over its castle's quest list.
                if (briefingLevel != null)
                {
                    // The briefing index is set on MenuStoryQuest before ShowStoryQuestBriefing,
                    // which reads that index.
                    MenuStoryQuest.Instance.m_questIndex = briefingLevel.QuestIndex;
                    MenuStoryQuest.Instance.ShowStoryQuestBriefing();
                }

                TutorialWatcherComponent.OnTutorialMilestoneReached();
			}
		}
		public void OnHeroStateComplete()
		{
			if (CheckStateCalledCounter(MenuStateNames.Hero))
			{
				UpdateFromPlayerProfile();
                SetRotationControllerTarget(m_player);

                // The false argument is the same flag GoFromEquipToHero passes as true when
                // returning from equipment.
                m_menuHero.ShowMenu(false);
			}
		}
		public void OnEquipStateComplete()
		{
			if (CheckStateCalledCounter(MenuStateNames.Equip))
			{
				UpdateFromPlayerProfile();
                SetRotationControllerTarget(m_player);

                TutorialWatcherComponent.OnTutorialMilestoneReached();
			}
		}
		public void OnShopStateComplete()
		{
			if (CheckStateCalledCounter(MenuStateNames.Shop))
			{

                // Hack : can't start shop infos correctly before initial animation goes on complete...
                ShowShopUI();

				UpdateFromPlayerProfile();
                SetRotationControllerTarget(null);
			}
		}
		public void OnGuildStateComplete()
		{
			if (CheckStateCalledCounter(MenuStateNames.Guild))
			{
				UpdateFromPlayerProfile();
                // any button calling this function will bring back  
                // the rotation to initial position
                SetRotationControllerTarget(null);
			}
		}
		public void OnMoreStateComplete()
		{
			if (CheckStateCalledCounter(MenuStateNames.More))
			{
				UpdateFromPlayerProfile();
                // any button calling this function will bring back  
                // the rotation to initial position
                SetRotationControllerTarget(null);
            }
		}

		/// <summary>
		/// Checks a local state complete counter.
		/// When the counter reaches the number of animators, returns true and the counter is reset.
		/// </summary>
		/// <returns><c>true</c>, if complete was reached and the counter reset, <c>false</c> otherwise.</returns>
		/// <param name="stateName">The name of the Mecanim animator state.</param>
		private bool CheckStateCalledCounter(string stateName)
		{
			// Reports for a state other than the current trigger do not count, which drops late
			// reports from a state that was just left.
			if (m_currentState != stateName)
			{
				return false;
			}

			m_stateCompleteCalled++;

			// With three animators, the third report returns true, and a fourth report for the
			// same state would return false, since the count is not cleared here. With no
			// animators, this returns false for every report.
			return (m_stateCompleteCalled == m_menuAnimators.Count);
		}

        public void OnFeedbackButtonReleased()
        {
            Application.OpenURL("https://feedback.example/to/survey");
        }

		/// <summary>
		/// Called when one of the footer buttons is released.
		/// </summary>
		/// <param name="trigger">The name of the Mecanim trigger that will go to the appropriate state.</param>
		public void OnFooterButtonReleased(string trigger)
        {
            // A footer press starts a fresh section: the back stack is emptied, and the hero is
            // put back on its base spot before the new animation.
            ClearHistory();

            ResetPlayerParentIfNecessary();

			MainMenuAudio.PlayButtonReleased(false); 

            ShowMenuFromFooterButton(trigger);
        }

        /// <summary>
        /// Fires the trigger on every animator, sets the touch zone active only for Quest, and
        /// picks which of the hero, guild and shop pages stay open. It then closes the equipment,
        /// story quest, drop-opening and daily quest menus for every trigger.
        /// </summary>
        private void ShowMenuFromFooterButton(string trigger)
        {
            // Must come first: it sets m_currentState and clears the completion count, so the
            // state handlers wait for this new trigger.
            SetTriggerOnAnimators(trigger);

            SetRotationControllerTarget(null);

            m_scrollZone.SetActive(false);
            bool heroMenuHide = true;
            bool guildMenuHide = true;
            bool shopMenuHide = true;

			switch (trigger)
			{
                case FooterButtons.Home:
                    ClearHistory();
					break;
				case FooterButtons.Quest:
					// The Quest section pushes a Campaign-level back action that returns to Home,
					// which shows the back button.
					HistoryPush(HistoryLevel.Campaign, m_sectionHistoryCallback);
					m_scrollZone.SetActive(true);
					break;
                case FooterButtons.Hero:
                    heroMenuHide = false;
                    break;
				case FooterButtons.Shop:
                    shopMenuHide = false;
					break;
				case FooterButtons.Guild:
                    guildMenuHide = false;
                    // The guild page is shown only when the RendezVous online mode is in use.
                    // Otherwise it is merely not hidden.
                    if (OnlineMainProcess.Instance.IsUsingRendezVous) 
                       m_guildMenu.ShowMenu();
					break;
				case FooterButtons.More:
					break;
			}

            // Each page is hidden unless its own trigger was chosen. The More trigger hides all
            // three pages.
            if (heroMenuHide && null != HeroPage)
                HeroPage.HideMenu();

            if (guildMenuHide)
                m_guildMenu.HideMenus();

            if (shopMenuHide)
              HideShopUI();


			EquipmentPage.HideMenu();
            MenuStoryQuest.Instance.HideStoryQuestMenu();
            MightyDropOpening.HideMenu();
            m_DailyQuestMenu.CloseMenu();
        }

        /// <summary>
        /// Resets the completion count and current state, resets and disables the touch zone, then
        /// triggers every animator. Animators whose current state on the given layer already has
        /// this name are not triggered again.
        /// </summary>
        public void SetTriggerOnAnimators(string trigger, int layer = 0)
		{
			m_stateCompleteCalled = 0;
			m_currentState = trigger;
            m_scrollZone.Reset();
            m_scrollZone.enabled = false;

            for (int i = 0; i < m_menuAnimators.Count; i++)
			{
				// This avoids queuing a trigger on an animator that is already in the target
				// state, where the trigger could linger and fire on a later transition.
				if (!m_menuAnimators[i].GetCurrentAnimatorStateInfo(layer).IsName(trigger))
				{
                    m_menuAnimators[i].SetTrigger(trigger);
                }
			}
		}

		/// <summary>
		/// Switches from the hero page to equipment for a slot. The Equip trigger completes through
		/// OnEquipStateComplete.
		/// </summary>
		public void GoToEquipmentScreen(GearSlot slot)
		{
            HeroPage.HideMenu();
            SetTriggerOnAnimators(c_equipmentTrigger);
            EquipmentPage.ShowMenu(slot);
		}

        /// <summary>
        /// Shows the hero page before triggering BackToHero. Since that state has no completion
        /// handler, OnHeroStateComplete's refresh and ShowMenu(false) do not run on this path.
        /// </summary>
        public void GoFromEquipToHero()
        {
            HeroPage.ShowMenu(true);
            SetTriggerOnAnimators(MenuStateNames.FromEquipToHero);

            EquipmentPage.HideMenu();
        }

        public void ShowTooltip(string message, Vector3 position)
        {
            m_tooltip.ShowTooltip(message, position);
        }

        public void HideToolTip()
        {
            m_tooltip.HideTooltip();
        }

        public void ShowDailyQuestMenu()
        {
            m_DailyQuestMenu.OpenMenu();
        }

        public void ShowShopUI()
        {
            MenuShop.ShowShop();
        }

        public void HideShopUI()
        {
            MenuShop.HideShop();
        }

        #endregion

#region History management


        /// <summary>
        /// Positions in the history stack. Each menu family numbers its own depths from 0, so
        /// Campaign, MenuEquipment, MenuShopPackDescription, MenuDailyQuest and
        /// DropOpeningGearPopup all clear the whole stack before pushing.
        /// </summary>
        public static class HistoryLevel
        {
            public const int Campaign = 0;
            public const int QuestSelection = 1;
            public const int QuestBriefing = 2;

            public const int MenuEquipment = 0;
            public const int MenuStash = 1;
            public const int StashGearPopup = 2;

            public const int MenuShopPackDescription = 0;
            public const int MenuShopErrorPopup = 1;

            public const int MenuDailyQuest = 0;

            public const int DropOpeningGearPopup = 0;
        }

        /// <summary>
        /// Going back from the Quest section acts like pressing Home, which also clears the
        /// history.
        /// </summary>
        private void SectionHistoryCallback()
        {
            ShowMenuFromFooterButton(FooterButtons.Home);
        }

        /// <summary>
        /// Undoes a castle selection: it hides the quest menu, resets the difficulty button to
        /// NORMAL, forgets the castle data and lets the map scroll again.
        /// </summary>
        private void QuestSelectionHistoryCallback()
        {
            MenuStoryQuest.Instance.HideStoryQuestMenu();
            MenuStoryQuest.Instance.ShowStoryQuestDifficultyButton(StoryCastleDifficulty.NORMAL);
            MenuStoryQuest.Instance.m_castleData = null;

            m_scrollZone.SetActive(true);
        }

        /// <summary>
		/// Called when Back button released
		/// </summary>
		public void OnBackButtonReleased()
        {
            MainMenuAudio.PlayBackButtonReleased();

            HistoryPop();
        }

        public void OnMailboxButtonReleased()
        {
            if (OnlineMainProcess.Instance.IsOnline)
            {
                ShowMenuFromFooterButton(FooterButtons.Guild);
                // Online, the guild section is opened first and the profile context menu is
                // attached under the "/MenuUI" object for the player's own profile id. Offline, it
                // opens with a null id and the section stays unchanged.
                GuildProfileContextMenu.Show(GameObject.Find("/MenuUI"), OnlineMainProcess.Instance.PlayerProfile.ProfileId, null);
            }
            else
            {
                GuildProfileContextMenu.Show(GameObject.Find("/MenuUI"), null, null);
            }
        }

        /// <summary>
        /// Removes the top back action, then invokes it. It hides the back button and detaches the
        /// Android callback when the popped entry was the only one; an empty stack is logged and
        /// left unchanged.
        /// </summary>
        public void HistoryPop()
        {
            int lastIndex = m_historyCallbacks.Count - 1;
            if (lastIndex < 0)
            {
                Debug.LogWarning("You are hacking time too far.");
                return;
            }
            // The entry is removed before the callback runs, so a callback that pushes or clears
            // history works on the already shortened stack.
            HistoryCallback callback = m_historyCallbacks[lastIndex];
            m_historyCallbacks.RemoveAt(lastIndex);
            callback();
            if (lastIndex == 0)
            {
                m_backButton.SetActive(false);
                MainProcess.Instance.AndroidBackButton.Callback = null;
            }
        }

        /// <summary>
        /// Truncates the stack to `level` entries, then appends. For example, with three entries,
        /// pushing at level 1 keeps one entry and leaves two. A level at or above the count just
        /// appends, so that entry's index can be lower than its level.
        /// </summary>
        public void HistoryPush(int level, HistoryCallback callback)
        {
            int count = m_historyCallbacks.Count;
            if (level < count)
            {
                m_historyCallbacks.RemoveRange(level, count - level);
            }
            m_historyCallbacks.Add(callback);
            if (!m_backButton.activeSelf)
            {
                m_backButton.SetActive(true);
            }
            // The Android callback is installed only when none is set, so a callback set by other
            // code is not replaced.
            if (MainProcess.Instance.AndroidBackButton.Callback == null)
            {
                MainProcess.Instance.AndroidBackButton.Callback = m_androidCallback;
            }
        }

        /// <summary>
        /// Only the list and the on-screen button are reset. The Android callback stays installed,
        /// and pressing it then reaches HistoryPop's empty-stack branch.
        /// </summary>
        public void ClearHistory()
        {
            m_historyCallbacks.Clear();
            m_backButton.SetActive(false);
        }

        #endregion

#region Start quest

        public enum CanStartStoryQuestError {
            None,
            NoWeaponEquipped,
            StashFull
        }

		/// <summary>
		/// Checks that a quest can start. On success, it stores the level to load, disables the
		/// Android back button and menu input, and starts the fade that leads to StartLoadingScene.
		/// On failure it shows the matching error popup. The result is returned either way.
		/// </summary>
		public CanStartStoryQuestError StartQuest(LevelDescriptor level)
		{
			var ret = CanStartStoryQuest(level);
			switch (ret)
			{ 
				case CanStartStoryQuestError.None :
					MightyGlobalData.Instance.SetLevelToLoad(level);

                    MainProcess.Instance.AndroidBackButton.enabled = false;
                    DisableInputs();
					m_fadeOverlay.StartFade(m_fadeStartQuest);
					break;
				case CanStartStoryQuestError.NoWeaponEquipped :
					m_errorPopup.Show(c_noWeaponEquippedErrorMessage, null);
					break;
				case CanStartStoryQuestError.StashFull :
					m_errorPopup.Show(c_stashFullErrorMessage, null);
					break;
				default :
					Debug.LogWarning("CanStartStoryQuestError : "+ret.ToString());
				break;
			}
			return ret;
		}

        /// <summary>
        /// A missing main-hand weapon is checked before a full stash. With both problems, only
        /// NoWeaponEquipped is reported.
        /// </summary>
        private CanStartStoryQuestError CanStartStoryQuest(LevelDescriptor level)
		{
            Gear mainHand = MightyGlobalData.Instance.PlayerProfile.Stash.GetEquippedGear(GearSlot.MainHand);

            if (null == mainHand)
                return CanStartStoryQuestError.NoWeaponEquipped;

            if (MightyGlobalData.Instance.PlayerProfile.Stash.IsFull)
                return CanStartStoryQuestError.StashFull;

            return CanStartStoryQuestError.None;
        }

        /// <summary>
        /// Runs from the quest fade. It stops the menu music, requests the Loading scene, and takes
        /// the touch zone and rotation controller out of ControlManager.
        /// </summary>
        private void StartLoadingScene()
		{
			MainMenuAudio.StopMainMusic();
            MainProcess.Instance.LoadScene(ScenesIndex.Loading, null, null);

            ControlManager.Instance.RemoveControllable(m_scrollZone);
            ControlManager.Instance.RemoveControllable(m_rotationController);
        }

        #endregion
        
#region Metascore Warning Popup

        public void ShowMetascoreWarningPopup()
        {
            m_metascoreWarningPopup.Show();
        }

        public void HideMetascoreWarningPopup()
        {
            m_metascoreWarningPopup.Hide();
        }
        #endregion

#region Control Management

        /// <summary>
        /// Counterpart of DisableInputs. Touch-zone inputs are reset before it is registered again,
        /// so input from while it was disabled is dropped.
        /// </summary>
        public void EnableInputs()
        {
            m_UICanvasGroup.blocksRaycasts = true;
            m_scrollZone.ResetInputs();
            ControlManager.Instance.AddControllable(m_scrollZone);
            ControlManager.Instance.AddControllable(m_rotationController);
        }

        /// <summary>
        /// Setting blocksRaycasts to false makes the UI canvas group ignore clicks, and removing
        /// the controllables stops map scrolling and hero rotation.
        /// </summary>
        public void DisableInputs()
        {
            m_UICanvasGroup.blocksRaycasts = false;
            ControlManager.Instance.RemoveControllable(m_scrollZone);
            ControlManager.Instance.RemoveControllable(m_rotationController);
        }

#endregion

        /// <summary>
        /// Saves the rewards of every level gained and flags a skill unlock if any gained level has
        /// one. For example, going from 3 to 5 saves levels 4 and 5. When the current level is not
        /// above the previous one, nothing happens.
        /// </summary>
        public void UnlockLevelUpRewards(int levelPrevious, int levelCurrent)
        {
            for (int level = levelPrevious + 1; level <= levelCurrent; level++)
            {
                LevelUpManager.SaveLevelUpRewards(level);
            }

            // The loop stops at the first level that unlocks a skill, because one is enough to set
            // the flag. The flag is never cleared here.
            for (int level = levelPrevious + 1; level <= levelCurrent; level++)
            {
                if (LevelUpManager.HasUnlockedSkill(level))
                {
                    m_hasUnlockedSkill = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Clears the skill flag and refreshes the hero page's marker. The footer hero marker only
        /// changes on the next UpdateHeroButtonBetterMarker call.
        /// </summary>
        public void ConsumeSkillUnlockedMarker()
        {
            m_hasUnlockedSkill = false;
            HeroPage.RefreshSkillUnlockedMarker();
        }


        /// <summary>
        /// Footer button references set in the inspector. The property returns a copy of this
        /// struct, so assigning its fields through the property changes nothing here.
        /// </summary>
        [Serializable]
        public struct FooterButtonReferencesContainer
        {
            public Button HomeButton;
            public Button QuestButton;
            public Button HeroButton;
            public Button ShopButton;
            public Button GuildButton;
            public Button MoreButton;
        }

        [SerializeField]
        private FooterButtonReferencesContainer m_footerButtonReferences;
        public FooterButtonReferencesContainer FooterButtonReferences { get {return m_footerButtonReferences; } }

        [Header("Tutorial requirements:")]
        [SerializeField]
        private Button m_campaignButton;

        /// <summary>
        /// Marked NonSerialized, so Unity does not save it with the scene. Each instance creates
        /// its own watcher at construction.
        /// </summary>
        [NonSerialized]
        private MightyTutorialWatcherComponent m_tutorialWatcherComponent = new MightyTutorialWatcherComponent();
        public MightyTutorialWatcherComponent TutorialWatcherComponent { get {return m_tutorialWatcherComponent; } }

        public MightyMetagame MightyMetagame {get {return m_mightyMetagame;}}

        public Button CampaignButton { get {return m_campaignButton;} }
        
        public MenuMetascoreWarningPopup MetascoreWarningPopup
        {
            get { return m_metascoreWarningPopup; }
        }
        
        
    }
}
