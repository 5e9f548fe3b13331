/*
 * Switches between a pick-a-summon prompt and a summary of the chosen summon, depending on whether
 * the MenuStoryQuest singleton currently returns summon data.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;
using System.Globalization;

namespace WelroLor
{
    public class MenuStoryQuestSummonButton : MonoBehaviourExtended
    {
        // Serialized

        [SerializeField]
        protected CanvasGroup m_PickSummonElements;
        
        [SerializeField]
        protected CanvasGroup m_SummonPickedElements;
        
        [SerializeField]
        protected Text m_SummonLevelLabel;
        
        [SerializeField]
        protected Text m_SummonNameLabel;
        
        [SerializeField]
        protected Text m_SummonMetascoreLabel;
        
        [SerializeField]
        protected Image m_SummonIcon;

        private void Awake() { }

        public void Refresh()
        {
            MenuStoryQuest castleChoice = SingletonMonoBehaviour<MenuStoryQuest>.Instance;

            SummonData summonData = castleChoice.GetSummonData();

            // Only alpha changes, so both groups keep their raycast and interactable settings
            // whichever one is shown.
            if (summonData == null)
                m_PickSummonElements.alpha = 1f;
            else
                m_PickSummonElements.alpha = 0f;
                
            if (summonData == null)
                m_SummonPickedElements.alpha = 0f;
            else
            {
                m_SummonPickedElements.alpha = 1f;
                
                // Rich text draws LVL at size 50 and the level number at size 100, so level 7
                // reads as a small LVL followed by a large 7.
                m_SummonLevelLabel.text = string.Format("<size=50>LVL</size><size=100>{0:G}</size>", summonData.SummonLevel);
                m_SummonNameLabel.text = summonData.SummonName;
                // Invariant culture with F0 rounds the metascore to a whole number, so 1234.6
                // shows as 1235 with no group separators, on any device locale.
                m_SummonMetascoreLabel.text = string.Format(CultureInfo.InvariantCulture, "{0:F0}", summonData.GetMetascore());
            }
        }
    }
}
