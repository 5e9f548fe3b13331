/*
 * Draws one quest button in a castle's quest selection. Indexes past the castle's quest count hide
 * the button. A quest that is not unlocked shows a lock, no number and no objective markers. An
 * unlocked quest shows a Roman numeral and one marker per objective. Sprites come from the
 * MenuStoryQuestSelection passed in, and unlock and completion state comes from the player profile
 * for that castle, difficulty and index. Clicking writes the index into MenuStoryQuest and opens
 * the briefing.
 */
using System;
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    [RequireComponent(typeof(Button))]
    public class MenuStoryQuestButton : MonoBehaviourExtended
    {
        private int m_QuestIndex;

        private Button m_MainButton;
        private Image m_button;
        private Text m_text;

        [SerializeField]
        private Image m_lock;
        [SerializeField]
        private Image[] m_Objectives;

        /// <summary>
        /// Indexed by the zero-based quest index, so index 0 shows "I"; only the first five quests
        /// have a label here.
        /// </summary>
        private static readonly string[] s_numberToRoman = new[]{"I", "II", "III", "IV", "V"};

        void Awake()
        {
            m_button = GetComponent<Image>();
            m_MainButton = GetComponent<Button>();
            m_text = GetComponentInChildren<Text>();
        }

        public void Refresh(MenuStoryQuestSelection questSelection, CastleData castleData, int questIndex, StoryCastleDifficulty difficulty)
        {
            if ( questIndex >= castleData.Quests.Count )
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            m_QuestIndex = questIndex;
            
		    string nameId = castleData.Quests[questIndex].NameLocalizationId;
            string castleGuid = castleData.Guid;
            MightyPlayerProfile playerProfile = MightyGlobalData.Instance.PlayerProfile;
            bool unlocked = playerProfile.IsStoryQuestUnlocked(castleGuid, difficulty, questIndex);
            bool next = false;

            //Check if its the next quest
            if ( unlocked )
            {
                // An unlocked quest that is not yet completed counts as the next one to play.
                next = !playerProfile.IsStoryQuestCompleted(castleGuid, difficulty, questIndex);
            }

            m_MainButton.interactable = unlocked;
            //Set Button Sprite
            if ( unlocked )
            {
                // Unlocked quests use ButtonNext while they are next and ButtonOn once completed.
                m_button.sprite = next ? questSelection.ButtonNext : questSelection.ButtonOn;
                m_lock.gameObject.SetActive(false);
                m_text.gameObject.SetActive(true);
				m_text.text = s_numberToRoman[questIndex];
            }
            else
            {
                m_button.sprite = questSelection.ButtonOff;
                m_lock.gameObject.SetActive(true);
                m_text.gameObject.SetActive(false);
            }

            //Set Objectives sprite
            if ( unlocked )
            {
                int numObjectives = m_Objectives.Length;
                for ( int i = 0; i < numObjectives; ++i )
                {
                    m_Objectives[i].gameObject.SetActive(true);

                    bool objectiveCompleted = playerProfile.IsStoryQuestObjectiveUnlocked(castleGuid, difficulty, questIndex, i);

                    if ( objectiveCompleted )
                    {
                        m_Objectives[i].sprite = questSelection.ObjectiveOn;
                    }
                    else
                    {
                        // Unfinished objectives get ObjectiveNext on the next quest and
                        // ObjectiveOff on a completed quest.
                        m_Objectives[i].sprite = next ? questSelection.ObjectiveNext : questSelection.ObjectiveOff;
                    }
                }
            }
            else
            {
                int numObjectives = m_Objectives.Length;
                for ( int i = 0; i < numObjectives; ++i )
                {
                    m_Objectives[i].gameObject.SetActive(false);
                }
            }
        }

        public void SelectQuest()
        {
            MightyMenuSystem.Instance.MainMenuAudio.PlayButtonReleased();

            var questManager = MenuStoryQuest.Instance;
            // ShowStoryQuestBriefing reads m_questIndex, so the index is written before that call.
            MenuStoryQuest.Instance.m_questIndex = m_QuestIndex;

            questManager.ShowStoryQuestBriefing();
        }

        public Button Button
        {
            get { return m_MainButton; }
        }
    }
}
