using System;

namespace GartaRix.Extensions
{
    public static class DateTimeOffsetExtensions
    {
        /// <summary>
        /// The time as seen in the time zone, in the format given (or the general one when none is).
        /// </summary>
        public static string ToTimeZonedString(this DateTimeOffset dateTime, TimeZoneInfo timeZone, string format)
        {
            var local = TimeZoneInfo.ConvertTime(dateTime, timeZone);
            return string.IsNullOrWhiteSpace(format) ? local.ToString() : local.ToString(format);
        }
    }
}
