/*
 * Shows one objective as a line of text and a progress slider.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class GuildSeasonObjectiveListItem : MonoBehaviour
    {
        [SerializeField]
        public Text m_objectiveText;

        [SerializeField]
        public Slider m_objectiveSlider;

        public void SetObjective(ObjectiveInfo objective)
        {
            // Action "Kill", Current 3, Count 10 and Target "Orcs" give "Kill 3/10 Orcs", and the
            // slider is set to a maximum of 10 with value 3.
            m_objectiveText.text = string.Format("{0} {1}/{2} {3}", objective.Action, objective.Current, objective.Count, objective.Target);
            m_objectiveSlider.maxValue = objective.Count;
            m_objectiveSlider.value = objective.Current;
        }
    }
}
