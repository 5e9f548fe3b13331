/*
 * Asset for one skill: its action, icon, color, a level from 1 to 3, and description text that
 * GetFormattedDescription returns unchanged.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class SkillData : MightyScriptableObject
    {
        public MightyActionData m_action;
        public Sprite m_icon;
        public Color m_color = Color.white;

        [Range(1, 3)]
        public byte m_level = 1;

        public string m_rawDescription = "Undefined";

        public string GetFormattedDescription()
        {
            return m_rawDescription;
        }
    }
}
