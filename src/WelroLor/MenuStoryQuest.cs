/*
 * Runs the story-quest menu by switching the level-selection and briefing panels through Animator
 * Show/Hide booleans, showing or hiding the difficulty button through its CanvasGroup, and
 * tracking which panel is up in m_state. The current selection lives in public fields here:
 * castle, quest index, difficulty and summon choice. The briefing and quest buttons read and write
 * those fields through the singleton. ShowStoryQuestSelection opens the list, a quest button sets
 * m_questIndex and calls ShowStoryQuestBriefing, and the history entry pushed there leads back to
 * selection through HideQuestBriefing. StartStoryQuest hands the chosen summon back to the
 * briefing panel, which launches the quest.
 */
using Rendavio;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class MenuStoryQuest : SingletonMonoBehaviour<MenuStoryQuest>
    {
        [SerializeField]
        protected Animator m_QuestBriefingAnimator;

        private Animator m_LevelSelectionAnimator;

        [SerializeField]
        private Button m_difficultyButton;
        private Text m_difficultyText;
        private CanvasGroup m_difficultyButtonCanvasGroup;

        private int m_hideId;
        private int m_showId;

        protected MenuStoryQuestSelection m_QuestSelectionMenu;
        protected MenuStoryQuestBriefing m_QuestBriefingMenu;

        private MenuStoryState m_state;
        public MenuStoryState State { get { return m_state; } }

        [NonSerialized]
        public CastleData m_castleData = null;
        [NonSerialized]
        public StoryCastleDifficulty m_castleDifficulty = StoryCastleDifficulty.NORMAL;
        
        private HistoryCallback m_questBriefingHistoryCallback;

        /// <summary>
        /// Stays at int.MaxValue until a quest button writes the chosen index, and
        /// ShowStoryQuestBriefing reads it, so the button has to set it first.
        /// </summary>
        [NonSerialized]
        public int m_questIndex = int.MaxValue;
        /// <summary>
        /// Indexes m_FakeSummonsData, and a value equal to the array length means no summon is
        /// chosen.
        /// </summary>
        [NonSerialized]
        public int m_summonId = Int32.MaxValue;

        public SummonData[] m_FakeSummonsData = new SummonData[3];

        [NonSerialized]
        private readonly MightyTutorialWatcherComponent m_tutorialWatcherComponent = new MightyTutorialWatcherComponent();

        /// <summary>
        /// Refreshes the metascore of each prepared summon, then resets the choice to "no summon"
        /// by setting the index to the array length.
        /// </summary>
        public void CreateFakeSummonsData()
        {
            for (int i = 0; i < m_FakeSummonsData.Length; ++i)
            {
                m_FakeSummonsData[i].RefreshMetascore();
            }
            m_summonId = m_FakeSummonsData.Length;
        }

        /// <summary>
        /// Cycles through every summon plus the no-summon slot because the modulus is length + 1.
        /// With three entries the index runs 0, 1, 2, 3, then wraps to 0.
        /// </summary>
        public void SetNextSummon()
        {
            m_summonId = (m_summonId + 1)%(m_FakeSummonsData.Length+1);    
        }

        /// <summary>
        /// Returns null for the extra slot, where the index equals the length, and for any larger
        /// value such as the initial Int32.MaxValue.
        /// </summary>
        public SummonData GetSummonData()
        {
            if (m_summonId >= m_FakeSummonsData.Length)
                return null;
            return m_FakeSummonsData[m_summonId];
        }
    

        public override void Awake()
        {
            // Hashing the parameter names once lets every Show/Hide call pass integer ids to
            // SetBool.
            m_hideId = Animator.StringToHash("Hide");
            m_showId = Animator.StringToHash("Show");

            // Both lookups assume the serialized button has a Text and a CanvasGroup beneath it.
            // The label and show/hide code use them without checks.
            m_difficultyText            = m_difficultyButton.GetComponentInChildren<Text>();
            m_difficultyButtonCanvasGroup = m_difficultyButton.GetComponentInChildren<CanvasGroup>();

            // Stored once, so the same delegate instance goes to the menu history each time the
            // briefing opens.
            m_questBriefingHistoryCallback = HideQuestBriefing;
        }

        private void Start()
        {
            CreateFakeSummonsData();
            //Get menu member
            GameObject levelSelection = MightyMenuSystem.Instance.LevelSelectionCanvas;
            // Done in Start rather than Awake because it reads MightyMenuSystem.Instance and
            // components on the level-selection canvas of another object.
            m_QuestSelectionMenu = levelSelection.GetComponent<MenuStoryQuestSelection>();
            m_LevelSelectionAnimator = levelSelection.GetComponent<Animator>();

            m_QuestBriefingMenu = GetComponentInChildren<MenuStoryQuestBriefing>(true);

            // Every panel starts hidden, the castle is cleared and the state is Hidden.
            HideStoryQuestMenu();
        }

        // The functions below are called throughout the UI
        #region UI NAvigation
        public void ShowStoryQuestDifficultyButton(StoryCastleDifficulty difficulty = StoryCastleDifficulty.NORMAL)
        {
            // Sets the state to Idle without moving either panel, and SetDifficulty also redraws
            // the menu castles for the given difficulty.
            ShowDifficultyButton();
            SetDifficulty(difficulty);

            m_state = MenuStoryState.Idle;
        }

        public void ShowStoryQuestSelection(MenuCastle castle, CastleData castleData)
        {
            m_castleData = castleData;
            // The shared selection canvas is reparented onto the chosen castle before Refresh,
            // which reads the m_castleData set just above.
            castle.AttachQuestSelectionCanvas(m_QuestSelectionMenu.gameObject);

            m_QuestSelectionMenu.Refresh();

            ShowLevelSelection();
            HideBriefing();
           
            m_state = MenuStoryState.LevelSelection;
        }

        public void ShowStoryQuestBriefing()
        {
            var menu = MightyMenuSystem.Instance;
            // Registers HideQuestBriefing so stepping back through the menu history returns from
            // the briefing to level selection.
            menu.HistoryPush(2, m_questBriefingHistoryCallback);
            menu.HideToolTip();

            // Uses the m_questIndex written by the quest button and the currently selected
            // difficulty.
            m_QuestBriefingMenu.Refresh(m_castleData, m_questIndex, m_castleDifficulty);

            HideLevelSelection();
            ShowBriefing();

            HideDifficultyButton();
            m_state = MenuStoryState.QuestBriefing;
        }

        public void HideStoryQuestMenu()
        {
            MightyMenuSystem.Instance.HideToolTip();

            HideBriefing();
            HideLevelSelection();
            HideDifficultyButton();

            m_castleData = null;

            m_state = MenuStoryState.Hidden;
        }

        /// <summary>
        /// History callback. Resets the metascore display to neutral with factor 1.0, undoing the
        /// elemental factor the briefing applied, then restores the selection panel and the
        /// difficulty button.
        /// </summary>
        private void HideQuestBriefing()
        {
            MightyMenuSystem.Instance.HideToolTip();
            MightyMenuSystem.Instance.UpdateMetascoreUI(GearElement.Neutral, 1.0f);
            HideBriefing();
            ShowLevelSelection();
            ShowDifficultyButton();
            m_state = MenuStoryState.LevelSelection;
        }
        #endregion

        #region Events reported from child Menu
        /// <summary>
        /// Both child-menu appearance events only report a tutorial milestone to the shared
        /// watcher.
        /// </summary>
        protected void OnSelectionMenuAppeared()
        {
            TutorialWatcherComponent.OnTutorialMilestoneReached();
        }

        protected void OnBriefingMenuAppeared()
        {
            TutorialWatcherComponent.OnTutorialMilestoneReached();
        }
        #endregion

        public void StartStoryQuest()
        {
            m_QuestBriefingMenu.StartStoryQuest(GetSummonData());
        }

        #region Show/hide Animations
        private void ShowLevelSelection()
        {
            // Each pair sets Show and Hide to opposite values, so the animator never sees both
            // true at once.
            m_LevelSelectionAnimator.SetBool(m_showId, true);
            m_LevelSelectionAnimator.SetBool(m_hideId, false);
        }

        private void HideLevelSelection()
        {
            m_LevelSelectionAnimator.SetBool(m_showId, false);
            m_LevelSelectionAnimator.SetBool(m_hideId, true);
        }

        private void ShowBriefing()
        {
            m_QuestBriefingAnimator.SetBool(m_showId, true);
            m_QuestBriefingAnimator.SetBool(m_hideId, false);
        }

        private void HideBriefing()
        {
            m_QuestBriefingAnimator.SetBool(m_showId, false);
            m_QuestBriefingAnimator.SetBool(m_hideId, true);
        }

        private void ShowDifficultyButton()
        {
            // Hiding through alpha and blocksRaycasts keeps the button object active while it is
            // invisible and unclickable.
            m_difficultyButtonCanvasGroup.alpha = 1.0f;
            m_difficultyButtonCanvasGroup.blocksRaycasts = true;
        }

        private void HideDifficultyButton()
        {
            m_difficultyButtonCanvasGroup.alpha = 0.0f;
            m_difficultyButtonCanvasGroup.blocksRaycasts = false;
        }

        /// <summary>
        /// The byte value of the difficulty picks its label from this three-entry table.
        /// </summary>
        private static readonly string[] s_DifficultyLabels = new string[] { "NORMAL", "HARD", "EXTREME" };

        private void SetDifficulty(StoryCastleDifficulty difficulty)
        {
            m_castleDifficulty = difficulty;
            m_difficultyText.text = s_DifficultyLabels[(byte)m_castleDifficulty];
            // The selection list is refreshed only while a castle is chosen, since
            // HideStoryQuestMenu sets m_castleData to null.
            if (m_castleData)
            {
                m_QuestSelectionMenu.Refresh();
            }
            // Every menu castle is redrawn for the new difficulty, whether or not a castle is
            // selected.
            var menuCastles = MightyMenuSystem.Instance.MenuCastles;
            for (int i = 0; i < menuCastles.Length; ++i)
            {
                menuCastles[i].Refresh(m_castleDifficulty);
            }
        }

        public void IncreaseCastleDifficulty()
        {
            MightyMenuSystem.Instance.MainMenuAudio.PlayButtonReleased(); 
            // Steps to the next difficulty and wraps after the third: byte value 2 + 1 = 3, and 3
            // % 3 = 0 returns to the first.
            SetDifficulty((StoryCastleDifficulty)((((byte)m_castleDifficulty) + 1) % 3));
        }
        #endregion

        #region Public Access
        public MightyTutorialWatcherComponent TutorialWatcherComponent
        {
            get
            {
                return m_tutorialWatcherComponent;
            }
        }

        public MenuStoryQuestSelection QuestSelectionMenu
        {
            get { return m_QuestSelectionMenu; }
        }

        public MenuStoryQuestBriefing QuestBriefingMenu
        {
            get { return m_QuestBriefingMenu; }
        }
        #endregion
    }
}
