/*
 * Shows a war-effort goal as two sliders: the current value and the value after adding inc.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    public class GuildWarEffortProgressBar : MonoBehaviour
    {
        [SerializeField]
        private Text m_gearToGiveText;

        [SerializeField]
        private Slider m_valueSlider;

        [SerializeField]
        private Slider m_nextValueSlider;

        [SerializeField]
        private Text m_percentText;

        public void Set(Rift rift, int inc = 0)
        {
            m_gearToGiveText.text = rift.WarEffortGeartTypeAsText;
            m_valueSlider.maxValue = rift.WarEffortQuantity;
            // Both values are capped at the goal: with a quantity of 50, a value of 45 and inc 10,
            // the sliders show 45 and 50.
            m_valueSlider.value = System.Math.Min(rift.WarEffortValue, rift.WarEffortQuantity);
            m_nextValueSlider.maxValue = rift.WarEffortQuantity;
            m_nextValueSlider.value = System.Math.Min(rift.WarEffortValue + inc, rift.WarEffortQuantity);
            m_percentText.text = rift.GetWarEffortPercent(inc);
        }
    }
}
