/*
 * Fills a skill detail panel from a SkillData: Refresh sets the icon, the level as text and the
 * formatted description. MenuSkills calls it when its detail popup opens.
 */
using UnityEngine;
using UnityEngine.UI;


namespace WelroLor
{
	public class SkillDisplay : MonoBehaviour
	{
        //****************************************************************************
        // variables
        //****************************************************************************

        [SerializeField]
        private Image m_skillIcon;
        [SerializeField]
        private Text m_skillLevelText;
        [SerializeField]
        private Text m_skillDescriptionText;

        //****************************************************************************
        // public methods
        //****************************************************************************

        public void Refresh( SkillData skillData )
        {
            m_skillIcon.sprite = skillData.m_icon;
            // The level shows as a plain number, such as "2".
            m_skillLevelText.text = skillData.m_level.ToString();
            m_skillDescriptionText.text = skillData.GetFormattedDescription();
        }
	}
}
