/*
 * Fills the quest briefing panel for one quest of a castle at a given difficulty: its name,
 * objectives, up to six best-drop cards, elemental warning and metascore factor, prev/next
 * navigation and summon button. Refresh stores the castle, quest index and difficulty. GoToDungeon
 * shifts that index and redraws from the stored values, and StartStoryQuest builds the level
 * descriptor from them. Drop cards are created once in Start and reused on each redraw, while
 * RefreshDropCards takes castle and difficulty from the MenuStoryQuest singleton. Starting a quest
 * goes through MenuStoryQuest so the summon choice kept there is included.
 */
using System.Collections.Generic;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class MenuStoryQuestBriefing : MonoBehaviourExtended
    {
        /// <summary>
        /// Number of drop-card slots, and Start reads this many children of m_GearDropCardsLayout.
        /// </summary>
        private const int DropCardTotal = 6;

        int m_currentQuestIndex = -1;

        [SerializeField]
        protected Transform      m_GearDropCardsLayout;

        [SerializeField]
        protected Button         m_nextDungeonButton, m_prevDungeonButton;
        [SerializeField]
        protected Text           m_dungeonNameText;

        [SerializeField]
        protected Transform      m_dungeonElementRootUI;
        [SerializeField]
        protected Image          m_dungeonElementImage;
        [SerializeField]
        protected Text           m_elementalWarning;
        
        private CastleData                  m_currentCastleData;
        private StoryCastleDifficulty       m_currentDifficulty;

        [SerializeField]
        protected GameObject                m_DropCardPrefab;

        protected MightyCard[]              m_dropCards = new MightyCard[DropCardTotal];
        /// <summary>
        /// Drop ids in display order, rebuilt by RefreshDropCards; its count never exceeds
        /// DropCardTotal.
        /// </summary>
        private List<string>                m_bestDrops = new List<string>(DropCardTotal);
        
        protected MenuStoryQuestObjectives  m_storyQuestObjectives;
        protected MenuStoryQuestSummonButton m_summonButton;

        [SerializeField]
        private Button                      m_PlayButton;
        public Button PlayButton { get { return m_PlayButton; } }

        private void Awake()
        {
            m_storyQuestObjectives = GetComponentInChildren<MenuStoryQuestObjectives>();
            m_summonButton = GetComponentInChildren<MenuStoryQuestSummonButton>();
        }

        private void Start()
        {
            // Forces a layout pass so the sizeDelta values read below are current.
            Canvas.ForceUpdateCanvases();

            for (int i = 0; i < DropCardTotal; i++)
            {
                Transform cardPosition = m_GearDropCardsLayout.transform.GetChild(i);
                GameObject dropCardGO = GameObject.Instantiate(m_DropCardPrefab) as GameObject;
                dropCardGO.transform.SetParent(cardPosition,false);
                RectTransform cardPositionRect = cardPosition.GetComponent<RectTransform>();
                RectTransform dropCardRect = dropCardGO.GetComponent<RectTransform>();
                // Scales each card uniformly to fit the slot width. A 120-wide slot and a 240-wide
                // prefab give a scale of 0.5.
                dropCardGO.transform.localScale = Vector3.one * (cardPositionRect.sizeDelta.x/dropCardRect.sizeDelta.x);
                dropCardGO.SetActive(true);
                MightyCard card = dropCardGO.GetComponent<MightyCard>();
                m_dropCards[i] = card;
            }
        }

        /// <summary>
        /// GoToDungeon and StartStoryQuest later work from these stored values.
        /// </summary>
        public void Refresh(CastleData castleData, int questIndex, StoryCastleDifficulty difficulty)
        {
            m_currentCastleData         = castleData;
            m_currentQuestIndex         = questIndex;
            m_currentDifficulty         = difficulty;

            RefreshData(castleData, questIndex,  difficulty);
        }

        private void RefreshData(CastleData castleData, int questIndex, StoryCastleDifficulty difficulty)
        {
            // questIndex has to be a valid index into the castle's quest list.
            QuestData quest = castleData.Quests[questIndex];

            // Shows the two localization ids joined by " - ", as given.
            m_dungeonNameText.text               = string.Format("{0} - {1}", quest.NameLocalizationId, quest.DescriptionLocalizationId);
            m_storyQuestObjectives.Refresh(castleData, questIndex, difficulty);
            RefreshDropCards();

            RefreshElementalReduction(castleData.Element, difficulty);
            SetNavigationButtonsState();
            RefreshSummonButton();
        }

        private void RefreshSummonButton()
        {
            if (m_summonButton != null)
            {
                m_summonButton.Refresh();
            }
        }

        /// <summary>
        /// Adds offset to the stored index without a bounds check. The prev/next buttons set up in
        /// SetNavigationButtonsState appear only when the neighbouring quest exists.
        /// </summary>
        public void GoToDungeon(int offset)
        {
            MightyMenuSystem.Instance.HideToolTip();
            m_currentQuestIndex = m_currentQuestIndex + offset;
            RefreshData(m_currentCastleData, m_currentQuestIndex, m_currentDifficulty);
        }

        public void StartStoryQuest(SummonData summonData)
        {
            // The quest index is narrowed to byte for the descriptor.
            var levelDesc = new LevelDescriptor(GameModes.Story, m_currentCastleData, (byte)m_currentQuestIndex, m_currentDifficulty, summonData);
            MightyMenuSystem.Instance.StartQuest(levelDesc);
        }

        private void SetNavigationButtonsState()
        {
            MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;

            // On the last quest the unlock check below is skipped, so the next button stays
            // hidden.
            bool isLastQuest = (m_currentQuestIndex == m_currentCastleData.Quests.Count - 1);

            bool isQuestAvailable = !isLastQuest && playerProfile.IsStoryQuestUnlocked(m_currentCastleData.Guid, 
                                                                        m_currentDifficulty, m_currentQuestIndex + 1);

            m_nextDungeonButton  .gameObject.SetActive(!isLastQuest && isQuestAvailable);
            // The previous button is hidden only at the first quest.
            m_prevDungeonButton  .gameObject.SetActive(m_currentQuestIndex != 0);
        }

        private void RefreshElementalReduction(GearElement element, StoryCastleDifficulty difficulty)
        {
            // Any difficulty not matched below keeps a factor of 1.0.
            float elementalRedux = 1.0f;

            //Refresh Elemental data
            switch (difficulty)
            {
                case StoryCastleDifficulty.NORMAL:
                    elementalRedux = MightyGlobalData.Instance.GearElementalReductions.Normal;
                    break;
                case StoryCastleDifficulty.HARD:
                    elementalRedux = MightyGlobalData.Instance.GearElementalReductions.Hard;
                    break;
                case StoryCastleDifficulty.VERYHARD:
                    elementalRedux = MightyGlobalData.Instance.GearElementalReductions.VeryHard;
                    break;
                default:
                    break;
            }

            // Neutral castles hide the element icon and warning, though the sprite and colour are
            // assigned either way.
            bool hasElementalDifficulty = (element != GearElement.Neutral);

            m_dungeonElementImage.sprite = MightyCardData.GetGearElementSprite(element);
            m_dungeonElementImage.color = MightyCardData.GetGearCornerElementColor(element);

            m_dungeonElementRootUI.gameObject.SetActive(hasElementalDifficulty);
            m_elementalWarning.gameObject.SetActive(hasElementalDifficulty);

            if (hasElementalDifficulty)
            {
                m_elementalWarning.text = element.ToString() + " gear more effective here!";
            }

            // Pushes the element and factor to the shared metascore display, and
            // MenuStoryQuest.HideQuestBriefing resets it to neutral and 1.0.
            MightyMenuSystem.Instance.UpdateMetascoreUI(element, elementalRedux);
        }

        #region Drop cards
        public void RefreshDropCards()
        {
            MenuStoryQuest storyQuest = MenuStoryQuest.Instance;
            // Castle and difficulty come from the MenuStoryQuest singleton, while the quest index
            // is this panel's own.
            QuestData quest = storyQuest.m_castleData.Quests[m_currentQuestIndex];
            string[] gearDrops = quest.GetBestGearDrops(storyQuest.m_castleDifficulty);
            string[] materialDrops = quest.GetBestMaterialDrops(storyQuest.m_castleDifficulty);
            m_bestDrops.Clear();

            // Every card starts unknown, so slots past the last drop, or with an id that yields no
            // Drop, stay unknown.
            for (int i = 0; i < m_dropCards.Length; i++)
            {
                m_dropCards[i].SetCardUnknown();
            }
            if (gearDrops != null)
            {
                // Takes at most the first six gear drops.
                for (int i = 0; i < DropCardTotal; i++)
                {
                    if (i < gearDrops.Length)
                    {
                        m_bestDrops.Add(gearDrops[i]);
                    }
                }
            } //if (gearDrops != null)

            if (materialDrops != null)
            {
                // Up to two material drops go into the last slots. They start at 4 when there are
                // two or more and at 5 for one, overwriting gear where the slot exists and
                // appending otherwise. Six gear and two materials give four gear then two
                // materials. Three gear and one material append the material at index 3, since
                // slot 5 is past the end.
                int materialStartCategory = (materialDrops.Length >= 2) ? 4 : 5;
                for (int i = 0; i < 2; i++)
                {
                    if (i < materialDrops.Length)
                    {
                        if ((materialStartCategory + i) < m_bestDrops.Count)
                        {
                            m_bestDrops[materialStartCategory + i] = materialDrops[i];
                        }
                        else
                        {
                            m_bestDrops.Add(materialDrops[i]);
                        }
                    }
                }
            } //if (materialDrops != null)

            for (int i = 0; i < m_bestDrops.Count; ++i)
            {
                MightyCard card = m_dropCards[i];
                // Each id is resolved with an amount of 1, and a null result leaves the card
                // unknown.
                Drop drop = Drop.GetDrop(m_bestDrops[i], 1);
                if (drop != null)
                {
                    card.SetCardData(drop);
                }
            }
        }
        #endregion

        /// <summary>
        /// Goes through MenuStoryQuest, which adds its current summon choice and calls
        /// StartStoryQuest(SummonData) back on this panel.
        /// </summary>
        public void StartStoryQuest()
        {
            MightyMenuSystem.Instance.MainMenuAudio.PlayButtonReleased();
            MenuStoryQuest.Instance.StartStoryQuest();
        }

        public void SelectNextSummon()
        {
            MightyMenuSystem.Instance.MainMenuAudio.PlayButtonReleased();
            // Advances the summon index kept in MenuStoryQuest, then redraws the summon button,
            // which is optional and may be null.
            MenuStoryQuest.Instance.SetNextSummon();
            RefreshSummonButton();
        }
    }
}
