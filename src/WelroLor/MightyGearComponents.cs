/*
 * Describes how each gear statistic is labelled and formatted in the UI. GearStatUiDescription
 * scales a raw stat by its display factor and formats the result either as a whole number or with
 * two decimals, optionally followed by a percent sign. ListGearStatsUiDescription maps each
 * GameStats value to its description.
 */
using UnityEngine;
using System;
using Rendavio;

namespace WelroLor
{
    [System.Serializable]
    public class GearStatUiDescription
    {
        public string name = string.Empty;
        public Sprite icon = null;
        public float displayFactor = 1f; // display value = raw value * factor
        public bool isPercentage = false;
        public bool isInteger = false;
        const string s_classicFormat = "{0}";
        const string s_percentageFormat = "{0}%";

        public string GetDisplayFormat()
        {
            return (isPercentage ? s_percentageFormat : s_classicFormat);
        }

        public string ComputeText(float statValue)
        {
            float displayValue = statValue * displayFactor;

            string displayFormat = GetDisplayFormat();
            return ComputeText(displayValue, displayFormat, isInteger);
        }

        public static string ComputeText(float displayValue, string format, bool isInteger)
        {
            if (isInteger)
            {
                // Integer stats round up: a raw 0.153 with factor 100 gives 15.3, shown as 16, or
                // 16% when isPercentage is set.
                uint statValueUint = (uint)Mathf.CeilToInt(displayValue);
                string display = NumberFormatter.Format(statValueUint, NumberFormatter.NumberFormat.Separators);
                return string.Format(format, display);
            }
            else
            {
                // Otherwise two decimals in the current culture, so the same value shows as
                // 15.30%, with a comma as the decimal separator on some locales.
                return string.Format(format, displayValue.ToString("F2"));
            }
        }
    }

    [System.Serializable]
    public class ListGearStatsUiDescription
    {
        public GearStatUiDescription STR;
        public GearStatUiDescription CHC;
        public GearStatUiDescription CHD;
        public GearStatUiDescription HP;
        public GearStatUiDescription DEF;
        public GearStatUiDescription BLOCK;

        public GearStatUiDescription GetStatUiDescription(GameStats stat)
        {
            switch (stat)
            {
                case GameStats.STR: return STR;
                case GameStats.CHC: return CHC;
                case GameStats.CHD: return CHD;
                case GameStats.HP: return HP;
                case GameStats.DEF: return DEF;
                case GameStats.BLOCK: return BLOCK;
            }

            // A GameStats value with no field here throws instead of returning null.
            throw new ArgumentOutOfRangeException("Unknown statistic \"" + stat + "\"");
        }
    }
}
