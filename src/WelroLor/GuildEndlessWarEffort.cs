/*
 * Holds the war-effort section's participate button, amount text, slider and percent text;
 * GuildEndlessMenu sets the button and amount.
 */
using UnityEngine;
using UnityEngine.UI;

using Rendavio;
using Rendavio.Online;
using Rendavio.Online.Guild;

namespace WelroLor
{
    public class GuildEndlessWarEffort : MonoBehaviour
    {
        public Button ParticipateButton;
        public Text GearToGiveText;
        public Slider m_valueSlider;
        public Text m_percentText;
    }
}
