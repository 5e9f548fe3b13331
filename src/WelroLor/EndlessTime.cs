/*
 * Parses a yyyyMMdd day and reports whether the current local time falls within that day.
 */
using System;
using System.Globalization;

namespace WelroLor
{
    public class EndlessTime
    {
        private DateTime day;

        public EndlessTime(string dayLiteral)
        {
            // Parsing uses the invariant culture and this exact pattern, so any other layout
            // throws a FormatException here.
            day = DateTime.ParseExact(dayLiteral, "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public bool IsCurrent
        {
            get
            {
                // The window runs from midnight of the parsed day up to 23:59:59 later, with that
                // last instant excluded.
                if (day <= DateTime.Now && DateTime.Now < day + new TimeSpan(0, 23, 59, 59))
                    return true;
                return false;
            }
        }
    }
}
