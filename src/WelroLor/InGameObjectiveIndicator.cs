/*
 * Shows the story tooltip for one level objective, at the indicator's position, when the indicator
 * is pressed. Levels whose castle id equals "DefaultCastleId" show nothing; otherwise
 * m_objectiveIndex picks the entry from the level's objective list.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class InGameObjectiveIndicator : MonoBehaviour
    {
        /*****************************************************
         * Member
         */

        [SerializeField] private int m_objectiveIndex;

        [SerializeField] private StoryObjectiveTooltip m_tooltip;

        /*****************************************************
         * Methods
         */

        public void OnObjectiveIndicatorPressed()
        {
            var currentGame = SingletonMonoBehaviour<MightyBaseGame>.Instance;
            if (currentGame.CurrentLevel.CastleId != "DefaultCastleId")
            {
                StoryObjective currentObjective = currentGame.CurrentLevel.LevelObjectives[m_objectiveIndex];
                m_tooltip.ShowTooltip(currentObjective.m_storyDescription, transform.position);
            }
        }
    }
}
