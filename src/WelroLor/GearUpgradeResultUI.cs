/*
 * Shows a gear's level and the bonus gained by an upgrade as two texts; SetLevel(5, 2) writes
 * Level 5 and +2.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class GearUpgradeResultUI : MonoBehaviour
	{
		/*----------------------------------------------------------------------------------------*/
		private static string s_levelTextFormat = "Level {0}";
		private static string s_levelUpgradeTextFormat = "+{0}";

		/*----------------------------------------------------------------------------------------*/
		[SerializeField] Text m_levelText;
		[SerializeField] Text m_levelUpgradeText;

		/*----------------------------------------------------------------------------------------*/
		public void SetLevel(int currentGearLevel, int bonus)
		{
			// Both texts are rewritten on every call; nothing is kept between calls.
			m_levelText.text = string.Format(s_levelTextFormat, currentGearLevel);
			m_levelUpgradeText.text = string.Format(s_levelUpgradeTextFormat, bonus);
		}
	}
}
