/*
 * Fills one stat row with an icon and a text: the lookup methods fetch the stat's UI description
 * from the menu system's list, let it format the value, and hand the icon and text to Refresh.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	public class GearStatisticUI : MonoBehaviour
	{
		public Image StatsIcon;
		public Text ValueText;
		
		public void Refresh(Sprite sprite, string text)
		{
			StatsIcon.sprite = sprite;
			ValueText.text = text;
		}

		public void RefreshFromStatsComponent(GameStats statistic, StatsComponent stats)
		{
			// Reads the value from the stats component and forwards it, so both entry points end
			// in the same lookup.
			float statValue = stats.GetStat(statistic);
			RefreshFromStatistic(statistic, statValue);
		}

		public void RefreshFromStatistic(GameStats statistic, float statValue)
		{
			GearStatUiDescription uiDescription = MightyMenuSystem.Instance.GearStatsUiDescriptionList.GetStatUiDescription(statistic);
			string s = uiDescription.ComputeText(statValue);
			Refresh(uiDescription.icon, s);
		}
	}
}
