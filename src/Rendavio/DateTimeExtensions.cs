using System;

namespace Extension
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime s_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC, fractions included. A local time is converted to UTC
        /// first, so DateTime.Now and DateTime.UtcNow give the same value.
        /// </summary>
        public static double GetUnixEpoch(this DateTime dateTime)
        {
            return (dateTime.ToUniversalTime() - s_unixEpoch).TotalSeconds;
        }
    }
}
