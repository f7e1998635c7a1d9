/*
 * Converts between DateTime values and Unix epoch seconds, and formats epoch timestamps as
 * local-time strings in the invariant culture. Every formatter goes through LocalFromEpoch, so the
 * output follows the device's time zone. A zero timestamp is shown as n/a instead of as the epoch
 * date.
 */
using System;
using System.Globalization;

namespace Common
{
    public static class DateExtensions
    {
        public static string ToDayWithHour(this long timestamp)
        {
            if (timestamp == 0)
                return "n/a";

            return timestamp.LocalFromEpoch().ToString("ddd HH:mm", CultureInfo.InvariantCulture);
        }

        public static string ToHour(this long timestamp)
        {
            if (timestamp == 0)
                return "n/a";

            return timestamp.LocalFromEpoch().ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        public static string ToDateString(this long timestamp)
        {
            if (timestamp == 0)
                return "n/a";

            return timestamp.LocalFromEpoch().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string ToDisplayDateString(this long timestamp)
        {
            return timestamp.ToDateString();
        }

        public static string ToDtoString(this DateTime date)
        {
            // Converts to UTC first but adds no zone suffix, so the receiver must read the text as
            // UTC. A value of Unspecified kind is treated as local.
            return date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static long ToEpoch(this DateTime date)
        {
            // Convert.ToInt64 rounds fractional seconds to the nearest whole number, with ties
            // going to even. So 1.5 s past the epoch gives 2 and 0.5 s gives 0.
            return Convert.ToInt64((date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))
                .TotalSeconds);
        }

        public static DateTime LocalFromEpoch(this long epoch)
        {
            var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(epoch);
            return dt.ToLocalTime();
        }
    }
}
