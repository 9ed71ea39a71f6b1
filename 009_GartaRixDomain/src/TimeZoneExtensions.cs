/*
 * Turns a stored TimeZone record into a TimeZoneInfo. It tries three sources in order: the
 * Microsoft id, then a converted IANA id, then a custom zone built from the record's own fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace GartaRix.Domain
{
    public static class TimeZoneExtensions
    {
        public static TimeZoneInfo ToTimeZoneInfo(this TimeZone timeZone)
        {
            // A set MicrosoftId wins even when IanaId is also set. An unknown id throws instead of
            // falling through to the next step.
            if (!string.IsNullOrWhiteSpace(timeZone.MicrosoftId))
                return TimeZoneInfo.FindSystemTimeZoneById(timeZone.MicrosoftId);

            if (!string.IsNullOrWhiteSpace(timeZone.IanaId) &&
                TimeZoneInfo.TryConvertIanaIdToWindowsId(timeZone.IanaId, out var windowsTimeZoneId))
            {
                return TimeZoneInfo.FindSystemTimeZoneById(windowsTimeZoneId);
            }

            // UtcOffset is read as whole hours, so -5 gives a -05:00 base offset. Null adjustment
            // rules mean the zone has no daylight shift.
            return TimeZoneInfo.CreateCustomTimeZone(
                timeZone.Name,
                TimeSpan.FromHours(timeZone.UtcOffset),
                timeZone.Name,
                timeZone.Abbreviation,
                timeZone.AbbreviationDst,
                null);
        }
    }
}
