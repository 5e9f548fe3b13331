/*
 * Owns the game's tutorial flow: it loads the tutorial asset from Resources on first use, creates
 * one shared tutorial button under its own transform, and builds the primary tutorial that the
 * player's saved progression names as next. The tutorial it builds is kept in a field and advanced
 * once per frame from Update through ManualUpdate. Completion queries and completion writes go
 * through the tutorial progression stored in the player profile, and each completion saves the
 * profile at once. Initialize must run before TutorialsData or TutorialButton are read;
 * StartPrimaryTutorial calls it itself while the data is still null.
 */
using UnityEngine;
using Rendavio;


namespace WelroLor
{
    public sealed class MightyTutorialManager : SingletonMonoBehaviour<MightyTutorialManager>
    {
        public const string TUTORIALS_DATA_FILE_NAME = "TutorialsData";
        public const string TUTORIALS_DATA_RESOURCES_PATH = "Tutorials/";
        /// <summary>
        /// Format for the asset's project path; filled with the resources path and file name above,
        /// it gives Assets/Resources/Tutorials/TutorialsData.asset.
        /// </summary>
        public const string TUTORIALS_DATA_FULL_PATH = "Assets/Resources/{0}{1}.asset";
        private MightyTutorialsData m_tutorialsData = null;
        private MightyTutorialButton m_tutorialButton = null;
        /// <summary>
        /// Holds the tutorial built by the last StartPrimaryTutorial call; Update drives it for as
        /// long as it is non-null.
        /// </summary>
        private MightyTutorial m_tutorial = null;


        public MightyTutorialsData TutorialsData
        {
            get { return m_tutorialsData; }
        }
        public MightyTutorialButton TutorialButton
        {
            get { return m_tutorialButton; }
        }


        /// <summary>
        /// Loads Tutorials/TutorialsData from Resources, then instantiates the button prefab named
        /// in its common settings; TutorialsData and TutorialButton both stay null until this runs.
        /// </summary>
        private void InitializeTutorialsData()
        {
            //Load Tutorials Data
            m_tutorialsData = Resources.Load<MightyTutorialsData>(string.Format("{0}{1}", TUTORIALS_DATA_RESOURCES_PATH, TUTORIALS_DATA_FILE_NAME));

            //Create Tutorial Interaction Button
            GameObject tutorialButtonInstance = Instantiate(m_tutorialsData.Common.TutorialButtonPrefab);
            m_tutorialButton = tutorialButtonInstance.GetComponent<MightyTutorialButton>();
            // Passing false keeps the prefab's local position, rotation and scale instead of
            // preserving its world placement, and places the button in the manager's own
            // hierarchy.
            m_tutorialButton.transform.SetParent(this.transform, false);
        }


        public void Initialize()
        {
            InitializeTutorialsData();
        }
        /// <summary>
        /// Maps a primary tutorial id to its class; an id with no case yields null. The flag is
        /// passed to the tutorial so that it can choose whether to wait for scene set-up.
        /// </summary>
        private MightyTutorial InstantiateTutorial(TutorialPrimary tutorialId, bool shouldSkipSceneInitilizationWaiting)
        {
            switch (tutorialId)
            {
                case TutorialPrimary.FirstDungeon: return new MightyTutorial_FirstDungeon(this, shouldSkipSceneInitilizationWaiting);
                case TutorialPrimary.FirstDungeonRewards: return new MightyTutorial_FirstDungeonRewards(this, shouldSkipSceneInitilizationWaiting);
                case TutorialPrimary.InventoryEquip: return new MightyTutorial_InventoryEquip(this, shouldSkipSceneInitilizationWaiting);
                case TutorialPrimary.DungeonSelection: return new MightyTutorial_DungeonSelection(this, shouldSkipSceneInitilizationWaiting);
                case TutorialPrimary.ShortcutEquip: return new MightyTutorial_ShortcutEquip(this, shouldSkipSceneInitilizationWaiting);
                case TutorialPrimary.InventoryUpgrade: return new MightyTutorial_InventoryUpgrade(this, shouldSkipSceneInitilizationWaiting);
                default: return null;
            }
        }


        private void Update()
        {
            if (m_tutorial != null)
            {
                m_tutorial.ManualUpdate();
            }
        }
        /// <summary>
        /// The instance is stored before the readiness check, so a tutorial that is not ready is
        /// still held in m_tutorial and Update keeps calling its ManualUpdate. The tutorial is
        /// started, and the Android back button disabled, only when IsTutorialReady returns true.
        /// </summary>
        public void StartPrimaryTutorial(bool shouldSkipSceneInitilizationWaiting = false)
        {
            if (m_tutorialsData == null)
            {
                Initialize();
            }


            MightyPlayerTutorialProgression tutorialProgression = GetPlayerTutorialProgression();
            TutorialPrimary nextTutorial = tutorialProgression.GetNextPrimaryTutorial();
            m_tutorial = InstantiateTutorial(nextTutorial, shouldSkipSceneInitilizationWaiting);

            if (m_tutorial.IsTutorialReady() == true)
            {
                MainProcess.Instance.AndroidBackButton.enabled = false;
                m_tutorial.Start();
            }
        }
        /// <summary>
        /// Chains to the next primary tutorial with true, so the new tutorial skips waiting for
        /// scene initialization; this does nothing once the primary sequence is complete.
        /// </summary>
        public void StartNextTutorial()
        {
            if (IsPrimaryTutorialCompleted() == false)
            {
                StartPrimaryTutorial(true);
            }
        }


        /// <summary>
        /// True only while primary tutorials remain and a tutorial instance exists; once the
        /// progression reports the primary sequence complete, the result is false whatever
        /// m_tutorial holds.
        /// </summary>
        public bool IsPrimaryTutorialRunning()
        {
            if (IsPrimaryTutorialCompleted() == false)
            {
                return m_tutorial != null;
            }
            else
            {
                return false;
            }
        }

        public bool IsPrimaryTutorialCompleted()
        {
            MightyPlayerTutorialProgression tutorialProgression = GetPlayerTutorialProgression();
            return tutorialProgression.IsPrimaryTutorialCompleted();
        }
        public bool IsTutorialCompleted(TutorialPrimary tutorialId)
        {
            MightyPlayerTutorialProgression tutorialProgression = GetPlayerTutorialProgression();
            return tutorialProgression.IsTutorialCompleted(tutorialId);
        }
        public bool IsTutorialCompleted(TutorialSecondary tutorialId)
        {
            MightyPlayerTutorialProgression tutorialProgression = GetPlayerTutorialProgression();
            return tutorialProgression.IsTutorialCompleted(tutorialId);
        }


        /// <summary>
        /// Routes a raw id by casting it to the enum the flag names; for example (true,
        /// (int)TutorialPrimary.DungeonSelection) reaches the TutorialPrimary overload. The int is
        /// not range-checked.
        /// </summary>
        public void CompleteTutorial(bool isPrimaryTutorial, int tutorialId)
        {
            if (isPrimaryTutorial == true)
            {
                CompleteTutorial((TutorialPrimary)tutorialId);
            }
            else
            {
                CompleteTutorial((TutorialSecondary)tutorialId);
            }
        }
        public void CompleteTutorial(TutorialPrimary tutorialId)
        {
            MightyPlayerTutorialProgression tutorialProgression = GetPlayerTutorialProgression();
            tutorialProgression.CompleteTutorial(tutorialId);
            SaveTutorialProgression();
        }
        public void CompleteTutorial(TutorialSecondary tutorialId)
        {
            MightyPlayerTutorialProgression tutorialProgression = GetPlayerTutorialProgression();
            tutorialProgression.CompleteTutorial(tutorialId);
            SaveTutorialProgression();
        }

        /// <summary>
        /// The progression is read from the player profile, so after each completion the whole
        /// profile is marked dirty and saved.
        /// </summary>
        private void SaveTutorialProgression()
        {
            MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
            playerProfile.IsDirty = true;
            SaveManager.Instance.Save(playerProfile);
        }


        /// <summary>
        /// True only when the primary sequence and the secondary tutorials are all completed.
        /// </summary>
        public bool ShouldBeShutdown()
        {
            MightyPlayerTutorialProgression tutorialProgression = GetPlayerTutorialProgression();
            return (tutorialProgression.IsPrimaryTutorialCompleted() == true) && (tutorialProgression.AreSecondaryTutorialsCompleted() == true);
        }
        public bool AreTutorialsAllowed()
        {
            MightyPlayerTutorialProgression tutorialProgression = GetPlayerTutorialProgression();
            return tutorialProgression.m_areTutorialsAllowed;
        }
        private MightyPlayerTutorialProgression GetPlayerTutorialProgression()
        {
            MightyGlobalData globalData = MightyGlobalData.Instance;
            MightyPlayerProfile playerProfile = globalData.PlayerProfile;
            return playerProfile.TutorialProgression;
        }
    }
}
