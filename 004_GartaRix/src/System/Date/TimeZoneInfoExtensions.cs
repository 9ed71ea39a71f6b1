/*
 * Turns a time zone into a short label for a given moment, using a fixed table of US zone names
 * and falling back to a label built from the UTC offset.
 */
using System.Collections.Generic;
namespace System.Date
{
    public static class TimeZoneInfoExtensions
    {
        /// <summary>
        /// Keys are matched exactly against the zone's StandardName or DaylightName, so names that
        /// differ in wording or case fall through to the offset label.
        /// </summary>
        private static readonly Dictionary<string, string> _timeZoneAbbreviations = new Dictionary<string, string>
        {
            { "Eastern Standard Time", "EST" },
            { "Central Standard Time", "CST" },
            { "Mountain Standard Time", "MST" },
            { "Pacific Standard Time", "PST" },
            { "UTC", "UTC" },
            { "Eastern Daylight Time", "EDT" },
            { "Central Daylight Time", "CDT" },
            { "Mountain Daylight Time", "MDT" },
            { "Pacific Daylight Time", "PDT" }
        };

        public static string ToAbbreviatedName(this TimeZoneInfo timeZoneInfo, DateTimeOffset dateTime)
        {
            string timeZoneName;
            // Daylight saving is judged at the given moment, so the same zone can give PST or PDT
            // depending on the date.
            if (timeZoneInfo.IsDaylightSavingTime(dateTime)) timeZoneName = timeZoneInfo.DaylightName;
            else timeZoneName = timeZoneInfo.StandardName;


            if (_timeZoneAbbreviations.TryGetValue(timeZoneName, out var abbreviation))
            {
                return abbreviation;
            }
            else
            {
                // The fallback uses the offset carried by dateTime, not an offset computed from
                // timeZoneInfo.
                var timeOffset = dateTime.Offset;

                if (timeOffset == TimeSpan.Zero)
                {
                    return $"UTC";
                }
                else if (timeOffset > TimeSpan.Zero)
                {
                    return $"UTC+{timeOffset.Hours}";
                }
                else
                {
                    // Negative hours carry their own minus sign, so an offset of -3 hours yields
                    // UTC-3.
                    return $"UTC{timeOffset.Hours}";
                }
            }
        }

        /// <summary>
        /// Gets the current time in the time zone as <see cref="DateTimeOffset"/> with the zone's UTC offset in effect now.
        /// </summary>
        public static DateTimeOffset GetTimeFromUtc(this TimeZoneInfo timeZoneInfo)
        {
            // The result carries the offset in effect now, including daylight saving time.
            return TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, timeZoneInfo);
        }
    }
}
