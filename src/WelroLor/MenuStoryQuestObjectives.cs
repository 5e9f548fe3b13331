/*
 * Shows a story quest's three objective markers as on or off sprites on child buttons, and opens a
 * tooltip with an objective's story description when one is pressed. Awake collects the child
 * buttons and their Images as parallel arrays. Either Refresh overload then uses the player
 * profile to set each marker's sprite by completion state, and stores the objective list that
 * OnObjectiveTooltipPressed later reads. The first overload also checks whether the quest is
 * unlocked and shows or hides the markers through the shared CanvasGroup. A tooltip press only
 * works after a Refresh has stored that list.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;
using UnityEngine.UI;

namespace WelroLor
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MenuStoryQuestObjectives : MonoBehaviourExtended
    {
        /// <summary>
        /// Filled in Awake in hierarchy order; button i pairs with m_objectiveImages[i] and with
        /// objective i of the stored list.
        /// </summary>
        Button[] m_ObjectiveButtons;
        public Button[] ObjectiveButtons { get { return m_ObjectiveButtons; } }

        private Image[] m_objectiveImages;

        [SerializeField]
        private Sprite m_onSprite;

        [SerializeField]
        private Sprite m_offSprite;

        CanvasGroup m_ObjectivesCanvas;

        /// <summary>
        /// Set only when a Refresh reaches its end, so it stays null until then.
        /// </summary>
        private List<StoryObjective> m_objectives;
        
        private void Awake ()
        {
            m_ObjectiveButtons = GetComponentsInChildren<Button>();
            m_ObjectivesCanvas = GetComponent<CanvasGroup>();

            m_objectiveImages = new Image[m_ObjectiveButtons.Length];
            for ( int i = 0; i < m_ObjectiveButtons.Length; i++ ) {
                m_objectiveImages[i] = m_ObjectiveButtons[i].gameObject.GetComponent<Image>();
            }
        }

        /// <summary>
        /// The three visibility states differ only in CanvasGroup alpha and raycast blocking:
        /// hidden is invisible and unclickable, disabled is visible but unclickable, and enabled is
        /// both visible and clickable.
        /// </summary>
        public void HideButtons ()
        {
            m_ObjectivesCanvas.alpha = 0;
            m_ObjectivesCanvas.blocksRaycasts = false;
        }

        public void DisableButtons ()
        {
            m_ObjectivesCanvas.alpha = 1;
            m_ObjectivesCanvas.blocksRaycasts = false;
        }

        public void EnableButtons ()
        {
            m_ObjectivesCanvas.alpha = 1;
            m_ObjectivesCanvas.blocksRaycasts = true;
        }

        public void Refresh ( CastleData castleData, int questIndex, StoryCastleDifficulty difficulty )
        {
            // Hides the markers when the index is past the castle's quest list or the global data
            // singleton does not exist yet, since the profile lookup below needs it.
            if ( questIndex >= castleData.Quests.Count || !SingletonMonoBehaviour<MightyGlobalData>.IsCreated() ) {
                HideButtons();
                return;
            }

            string castleGuid = castleData.Guid;
            MightyPlayerProfile playerProfile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;

            // A locked quest hides the markers entirely rather than showing them all as off.
            if ( playerProfile.IsStoryQuestUnlocked( castleGuid, difficulty, questIndex ) ) {
                EnableButtons();

                // The count is fixed at three, so at least three child buttons are needed or
                // RefreshObjectiveButton throws.
                int objectiveCount = 3;
                for ( int j = 0 ; j < objectiveCount ; j ++) {
                    bool completedObjective =
                        playerProfile.IsStoryQuestObjectiveUnlocked( castleGuid , difficulty , questIndex , j );
                    RefreshObjectiveButton(j, completedObjective);
                }

                m_objectives = castleData.Quests[questIndex].DungeonObjectives;
            } else {
                HideButtons();
            }
        }

        /// <summary>
        /// For callers that already hold the castle id and objective list; it skips the unlock
        /// check and calls no show method, so the CanvasGroup keeps whatever state it already had.
        /// </summary>
        public void Refresh(string castleId, byte questIndex, StoryCastleDifficulty difficulty, List<StoryObjective> objectives)
        {
            if (questIndex < 0 || !SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
            {
                HideButtons();
                return;
            }
            MightyPlayerProfile playerProfile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;

            int objectiveCount = 3;
            for (int j = 0; j < objectiveCount; j++)
            {
                bool completedObjective =
                    playerProfile.IsStoryQuestObjectiveUnlocked(castleId, difficulty, questIndex, j);
                RefreshObjectiveButton(j, completedObjective);
            }

            m_objectives = objectives;
        }

        public void RefreshObjectiveButton ( int buttonIndex, bool isCompleted )
        {
            if ( buttonIndex < 0 || buttonIndex >= m_ObjectiveButtons.Length ) {
                throw new System.Exception( "No button for index " + buttonIndex );
            }

            // Completed objectives get the on sprite, and the image is made a raycast target so it
            // can receive the tooltip press.
            Sprite objectiveSprite = isCompleted ? m_onSprite : m_offSprite;
            m_objectiveImages [buttonIndex].sprite = objectiveSprite;
            m_objectiveImages[buttonIndex].raycastTarget = true;
        }

        /// <summary>
        /// objectiveIndex indexes both the stored objective list and the button array, so it must
        /// be valid in each.
        /// </summary>
        public void OnObjectiveTooltipPressed ( int objectiveIndex ) 
        {
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.MainMenuAudio.PlayButtonReleased(false);

            string displayText = m_objectives[objectiveIndex].m_storyDescription;
                
            Button objectiveButton = ObjectiveButtons[ objectiveIndex ];
            SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowTooltip( displayText, objectiveButton.transform.position );
        }
    }

}
