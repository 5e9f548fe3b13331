/*
 * Turns unsigned integers into display strings in one of three styles: plain digits, digits with
 * group separators, or a short form scaled to thousands, millions or billions. All three use one
 * shared culture built once in the static constructor. Format picks the style, and the big-number
 * path falls back to the separator style for values too small to shorten.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Rendavio
{
    public static class NumberFormatter
    {
        public enum NumberFormat
        {
            Default,    // 15423!
            Separators, // 15.423
            BigNumber,  // 15 k
        }

        /// <summary>
        /// The en-US culture with its separators swapped, so groups show as "." and decimals as
        /// ",".
        /// </summary>
        private static CultureInfo                     s_culture;
        private static string                          s_separatorsFormat   = "N0";
        /// <summary>
        /// Pairs of a threshold and a format, ordered from smallest to largest; each trailing comma
        /// in a format divides the value by 1000.
        /// </summary>
        private static KeyValuePair<ulong, string>[]   s_bigNumberFormats   =
        {
            new KeyValuePair<ulong, string>(99999,              "#,##0, K"),    // k
            new KeyValuePair<ulong, string>(99999999,           "#,##0,, M"),   // m
            new KeyValuePair<ulong, string>(99999999999,        "#,##0,,, B")   // g
        };

        static NumberFormatter()
        {
            s_culture = new CultureInfo("en-US");
            s_culture.NumberFormat.NumberDecimalSeparator = ",";
            s_culture.NumberFormat.NumberGroupSeparator = ".";
        }

        private static string FormatSeparators(ulong value)
        {
            return value.ToString(s_separatorsFormat, s_culture);
        }

        private static string FormatBig(ulong value)
        {
            // Walks from the largest threshold down, so the first match is the largest unit that
            // fits. For example, 150000 skips the M and B entries and gives "150 K".
            for (int i = s_bigNumberFormats.Length - 1;i >= 0;--i)
            {
                if (s_bigNumberFormats[i].Key < value)
                    return value.ToString(s_bigNumberFormats[i].Value, s_culture);
            }

            // Values up to 99999 match no threshold, so 99999 shows as "99.999".
            return FormatSeparators(value);
        }

        public static string Format(ulong value, NumberFormat format = NumberFormat.Default)
        {
            switch (format)
            {
            case NumberFormat.Separators:
                return FormatSeparators(value);

            case NumberFormat.BigNumber:
                return FormatBig(value);

            case NumberFormat.Default:
            default:
                // Plain digits with no group separators.
                return value.ToString(s_culture);
            }
        }
    }
}
