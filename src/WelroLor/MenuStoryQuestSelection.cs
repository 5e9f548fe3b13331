/*
 * Drives the quest-choice panel. Awake gathers every MenuStoryQuestButton below this object. Each
 * refresh then passes every button this panel, the current castle data and difficulty from the
 * MenuStoryQuest singleton, and the button's own position as the quest index. The sprite
 * properties expose shared button and objective art to those buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{

    public class MenuStoryQuestSelection : MonoBehaviourExtended
    {
        protected MenuStoryQuestButton[] m_QuestButtons;
        
        [Header("Sprites ref")]

        [SerializeField]
        Sprite m_buttonOff;
        public Sprite ButtonOff { get { return m_buttonOff; } }

        [SerializeField]
        Sprite m_buttonNext;
        public Sprite ButtonNext { get { return m_buttonNext; } }

        [SerializeField]
        Sprite m_buttonOn;
        public Sprite ButtonOn { get { return m_buttonOn; } }

        [SerializeField]
        Sprite m_objectiveOff;
        public Sprite ObjectiveOff { get { return m_objectiveOff; } }

        [SerializeField]
        Sprite m_objectiveNext;
        public Sprite ObjectiveNext { get { return m_objectiveNext; } }

        [SerializeField]
        Sprite m_objectiveOn;
        public Sprite ObjectiveOn { get { return m_objectiveOn; } }
        
        private void Awake ()
        {
            // Hierarchy order fixes the quest index each button receives, so reordering the
            // children changes which quest a button shows.
            m_QuestButtons = GetComponentsInChildren<MenuStoryQuestButton>();
        }

        public void Refresh ()
        {
            MenuStoryQuest menuStoryQuest = SingletonMonoBehaviour<MenuStoryQuest>.Instance;

            RefreshQuestButtons();
        }
        
        public void RefreshQuestButtons()
        {
            MenuStoryQuest menuStoryQuest = SingletonMonoBehaviour<MenuStoryQuest>.Instance;
            
            for (int i = 0; i < m_QuestButtons.Length; i++)
            {
                m_QuestButtons[i].Refresh(this, menuStoryQuest.m_castleData, i, menuStoryQuest.m_castleDifficulty);
            }
        }
        
        /// <summary>
        /// questIndex is a position in the gathered button array; an index outside it throws.
        /// </summary>
        public Button GetQuestButton ( int questIndex )
        {
            return m_QuestButtons[questIndex].Button;
        }
    }

}
