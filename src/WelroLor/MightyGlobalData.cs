/*
 * Holds the game-wide data for a session as a singleton component. That data covers the CSV text
 * assets for experience and gear set in the inspector, the fade overlay, the shop packs, the daily
 * quests, and the live player profile, progression monitor and shop manager. Awake builds these in
 * a fixed order: it checks the fade references, parses the experience table, then loads the player
 * profile from SaveManager or creates one from the default prefab. Last, it loads and registers
 * the progression monitor and then the shop manager. LevelDescriptor, declared here too, describes
 * the level to load, and SetLevelToLoad stores it on the player profile.
 */
using UnityEngine;
using WelroLor;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
    #region LevelDescriptor

    /// <summary>
    /// Describes one level: game mode, castle, quest index, difficulty and an optional summon. The
    /// asset references are marked NonSerialized and are rebuilt by OnLoad from the GUID strings
    /// kept alongside them.
    /// </summary>
    [System.Serializable]
    public class LevelDescriptor
    {
        public LevelDescriptor(GameModes gameMode, CastleData castleData, byte questIndex, StoryCastleDifficulty castleDifficulty = default(StoryCastleDifficulty), SummonData summonData = null)
        {
            GameMode = gameMode;
            QuestIndex = questIndex;
            // The quest is taken from the castle by index here, and its Guid is kept so that
            // OnLoad can find the asset again.
            Quest = castleData.GetQuest(questIndex); // initial fetch

            CastleData = castleData;
            CastleId = castleData.CastleId;
            CastleDifficulty = castleDifficulty;

            SummonData = summonData;

            // Save references
            QuestGUID = Quest.Guid;
            CastleDataGUID = CastleData.Guid;
        }

        /// <summary>
        /// Leaves every field at its default; with null GUIDs, OnLoad then does nothing.
        /// </summary>
        private LevelDescriptor()
        {
        }

        public void OnLoad()
        {
            // Both assets are looked up by GUID in "Data/AssetDatabase"; a null GUID leaves the
            // current reference unchanged.
            if (QuestGUID != null)
            {
                Quest = (QuestData)MightyDatabase<string, string, MightyScriptableObject>.GetAsset(QuestGUID, "Data/AssetDatabase");
            }
            if (CastleDataGUID != null)
            {
                CastleData = (CastleData)MightyDatabase<string, string, MightyScriptableObject>.GetAsset(CastleDataGUID, "Data/AssetDatabase");
            }
        }

        public GameModes GameMode;

        public string CastleId;
        public byte QuestIndex;
        public StoryCastleDifficulty CastleDifficulty;
        [System.NonSerialized]
        public QuestData Quest;
        private string QuestGUID;

        public SummonData SummonData;

        [System.NonSerialized]
        public CastleData CastleData;
        private string CastleDataGUID;
    }

    #endregion

    public class MightyGlobalData : SingletonMonoBehaviour<MightyGlobalData>
    {
        public MightyGlobalData()
        {
        }

        #region inspector

        [Header("Default Player profile")]
        [SerializeField]
        private GameObject m_defaultProfileData;

        // Experience
        [SerializeField]
        [Header("Experience")]
        TextAsset m_experiencePerLevelCsv;

        /// <summary>
        /// Filled by ReadExperiencePerLevel during Awake, with one entry per parsed CSV value.
        /// </summary>
        [System.NonSerialized]
        public uint[] ExperiencePerLevel;

        // Gear
        [SerializeField]
        [Header("Gear")]
        TextAsset m_gearVariables;

        [SerializeField]
        TextAsset m_gearInfos;
        [SerializeField]
        TextAsset m_gearStats;
        [SerializeField]
        TextAsset m_enemyStats;
        [SerializeField]
        TextAsset m_gearUpgrades;
        [SerializeField]
        TextAsset m_gearUpgradeCostsSC;

        [SerializeField]
        TextAsset m_gearRankUpRecipes;
        [SerializeField]
        TextAsset m_gearConversionToFuse;
        [SerializeField]
        TextAsset m_gearFuseRequirements;

        [SerializeField]
        GearElementReductions m_gearElementalReductions;

        [SerializeField]
        private FadeOverlay m_fadeOverlay;

        [SerializeField]
        private Canvas m_fadeCanvas;

        [System.NonSerialized]
        public StoryData StoryData;

        /// <summary>
        /// True when the level passed to SetLevelToLoad carries SummonData.
        /// </summary>
        private bool m_shouldSpawnSummon = false;

        [SerializeField]
        [Header("Shop")]
        private List<ShopPack> m_AllIapPacks = new List<ShopPack>();
        
        [SerializeField]
        private DailyQuestsHolder m_DailyQuestList;
        #endregion

        #region getter/setter
        public MightyPlayerProfile PlayerProfile
        {
            get { return m_playerProfile; }
        }

        public TextAsset GearVariables { get { return m_gearVariables; } }
        public TextAsset GearInfos { get { return m_gearInfos; } }
        public TextAsset GearStats { get { return m_gearStats; } }
        public TextAsset EnemyStats { get { return m_enemyStats; } }
        public TextAsset GearUpgrades { get { return m_gearUpgrades; } }
        public TextAsset GearUpgradeCostsSC { get { return m_gearUpgradeCostsSC; } }

        public TextAsset GearRankUpRecipes { get { return m_gearRankUpRecipes; } }
        public TextAsset GearFusePointsConversion { get { return m_gearConversionToFuse; } }
        public TextAsset GearFuseRequirements { get { return m_gearFuseRequirements; } }
        public GearElementReductions GearElementalReductions { get { return m_gearElementalReductions; } }

        public FadeOverlay FadeOverlay { get { return m_fadeOverlay; } }

        /// <summary>
        /// Reads the descriptor from whichever profile is current, so the value changes when
        /// ResetPlayerProfile swaps the profile.
        /// </summary>
        public LevelDescriptor CurrentLevelDesc { get { return m_playerProfile.LevelDescriptor; } }

        public bool ShouldSpawnSummon { get { return m_shouldSpawnSummon; } }

        public ProgressionMonitor ProgressionMonitor { get { return m_progressionMonitor; } }

        private ProgressionMonitor m_progressionMonitor;
        #endregion

        public void RemoteNotifyProgression(TrackedProgressionValue tpt, object args = null, bool saveProgression = false )
        {
            // Notifications sent before Awake creates the monitor are dropped without error.
            if (m_progressionMonitor != null)
            {
                m_progressionMonitor.NotifyProgression(tpt, args, saveProgression);
            }
        }

        public ShopManager ShopManager { get { return m_ShopManager; } }

        private ShopManager m_ShopManager;
        

        #region services
        MightyPlayerProfile m_playerProfile = new MightyPlayerProfile();
        #endregion

        override public void Awake()
        {
            base.Awake();

            // These checks run after base.Awake, so a missing reference stops Awake before any
            // save is loaded.
            if (null == m_fadeCanvas)
            {
                throw new System.Exception("m_fadeCanvas not set! Check singleton access order.");
            }

            if (null == m_fadeOverlay)
            {
                throw new System.Exception("m_fadeOverlay not set! Check singleton access order.");
            }
            
            ReadExperiencePerLevel();

            // read saves or generate them
            if (SaveManager.Instance.IsSaveExisting<MightyPlayerProfile>())
            {
                // The default stash is set up before the save is loaded into the profile, and
                // Initialize runs only after loading; registering the profile afterwards lets
                // later saves include it.
                m_playerProfile.Stash.SetupDefaultStash(m_playerProfile.Stash);
                SaveManager.Instance.loadSavable<MightyPlayerProfile>(m_playerProfile);
                m_playerProfile.Initialize();
                SaveManager.Instance.RegisterSavable(m_playerProfile);
            }
            else
            {
                // With no save present, the profile comes from the default prefab and is written
                // to disk straight away.
                ResetPlayerProfile();
            }

            // save manager
            SaveManager saveManager = SaveManager.Instance;

            // progression
            m_progressionMonitor = new ProgressionMonitor();
            // The quest list must be assigned before loading; CheckDailyQuests then runs on the
            // loaded state, before the monitor is registered for saving.
            m_progressionMonitor.DailyQuestList = m_DailyQuestList.QuestList;
            saveManager.loadSavable<ProgressionMonitor>(m_progressionMonitor);
            m_progressionMonitor.CheckDailyQuests();
            saveManager.RegisterSavable(m_progressionMonitor);

            List<IIapPack> tempAllPacks = new List<IIapPack>();
            // Copies the ShopPack list into an IIapPack list for InitializeShopManager, which runs
            // only after the saved shop state is loaded.
            for(int i=0; i < m_AllIapPacks.Count; i++)
            {
                var pack = m_AllIapPacks[i];
                tempAllPacks.Add(pack);
            }

            m_ShopManager = new ShopManager();
            saveManager.loadSavable<ShopManager>(m_ShopManager);
            m_ShopManager.InitializeShopManager(tempAllPacks);
            saveManager.RegisterSavable(m_ShopManager);
        }

        void ReadExperiencePerLevel()
        {
            // Each parsed value becomes one array entry; a value that is not a uint is logged and
            // stored as 0, so "abc" at index 3 gives ExperiencePerLevel[3] = 0.
            List<string> strArray = CSVParser.ParseCSVFileToStringList(m_experiencePerLevelCsv);

            int count = strArray.Count;
            this.ExperiencePerLevel = new uint[count];

            for (int i = 0; i < count; ++i)
            {
                string value = strArray[i];
                uint numResult = 0;
                try
                {
                    numResult = uint.Parse(value);
                }
                catch (System.FormatException e)
                {
                    Debug.LogError(string.Format("Not uint in {0} @ line {1} : {2}", m_experiencePerLevelCsv.name, i, value) + " " + e.Message + e.StackTrace);
                }
                this.ExperiencePerLevel[i] = numResult;
            }
        }

        public void UpdateGamePlayerInfo(WelroLorPlayerInfo gamePlayerInfo)
		{
            gamePlayerInfo.UpdateGamePlayerInfo(m_playerProfile);
        }

        public void SetLevelToLoad(LevelDescriptor level)
        {
            m_playerProfile.LevelDescriptor = level;
            // The flag is set on the singleton instance and is true only when the level has
            // SummonData.
            SingletonMonoBehaviour<MightyGlobalData>.Instance.m_shouldSpawnSummon = (level.SummonData != null);
        }

        public void ResetPlayerProfile()
        {
            ResetPlayerProfile(m_defaultProfileData);
        }

        public void ResetPlayerProfile(GameObject profileDataPrefab)
        {
            // A temporary copy of the prefab supplies the new profile through its
            // DefaultPlayerProfileHolder and is destroyed once the profile is saved.
            GameObject profileData = (GameObject)GameObject.Instantiate(profileDataPrefab);
            // SaveAll saves the profile in use.
            SaveManager.Instance.UnregisterSavable(m_playerProfile);
            // The old profile is unregistered before the swap and the new one registered after it,
            // so one profile is registered at a time.
            m_playerProfile = profileData.GetComponent<DefaultPlayerProfileHolder>().PlayerProfile;
            SaveManager.Instance.RegisterSavable(m_playerProfile);
            m_playerProfile.Stash.SetupDefaultStash(m_playerProfile.Stash);
            m_playerProfile.Initialize();
            m_playerProfile.IsDirty = true;

            SaveManager.Instance.Save(m_playerProfile);

            GameObject.Destroy(profileData);
		}
    }
}
