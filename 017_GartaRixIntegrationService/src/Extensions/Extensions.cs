using System.DirectoryServices.Protocols;
using System.Text;
using GartaRix.Integration.Service.Processors;
using Microsoft.AspNetCore.DataProtection;

namespace GartaRix.Integration.Service.Extensions
{
    /// <summary>
    /// Extension methods the service classes share.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Protects a secret for storing; null or empty values are stored as they are.
        /// </summary>
        public static string TryProtect(this IDataProtector protector, string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return protector.Protect(value);
        }

        /// <summary>
        /// Unprotects a stored secret; a value that does not unprotect (plain text) is returned as
        /// it is.
        /// </summary>
        public static string TryUnprotect(this IDataProtector protector, string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            try
            {
                return protector.Unprotect(value);
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// Converts a UTC time to the named time zone (Windows or IANA id); without a known zone
        /// to the machine's local time.
        /// </summary>
        public static DateTime ToLocalTimeZone(this DateTime utc, string timeZone)
        {
            if (utc.Kind == DateTimeKind.Unspecified)
                utc = DateTime.SpecifyKind(utc, DateTimeKind.Utc);
            if (!string.IsNullOrEmpty(timeZone)
                && TimeZoneInfo.TryFindSystemTimeZoneById(timeZone, out var zone))
                return TimeZoneInfo.ConvertTime(utc, zone);
            return utc.ToLocalTime();
        }

        public static DateTime? ToLocalTimeZone(this DateTime? utc, string timeZone)
        {
            return utc?.ToLocalTimeZone(timeZone);
        }

        /// <summary>
        /// Connect time in seconds as hh:mm:ss.
        /// </summary>
        public static string ToConnectTime(this int seconds)
        {
            return TimeSpan.FromSeconds(seconds).ToString(@"hh\:mm\:ss");
        }

        public static byte[] GetBytes(this string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// The first length characters; null stays null.
        /// </summary>
        public static string Limit(this string value, int length)
        {
            if (value == null || value.Length <= length)
                return value;
            return value.Substring(0, length);
        }

        /// <summary>
        /// The last length characters; null stays null.
        /// </summary>
        public static string Right(this string value, int length)
        {
            if (value == null || value.Length <= length)
                return value;
            return value.Substring(value.Length - length);
        }

        /// <summary>
        /// Number of pages needed for count items.
        /// </summary>
        public static int ToPages(this int count, int pageSize)
        {
            return (count + pageSize - 1) / pageSize;
        }

        /// <summary>
        /// Puts double quotes around a command line argument, unless it already has them.
        /// </summary>
        public static string ToQuoted(this string value)
        {
            if (value == null)
                return "\"\"";
            if (value.Length > 1 && value.StartsWith('"') && value.EndsWith('"'))
                return value;
            return "\"" + value + "\"";
        }

        /// <summary>
        /// Writes the rest of the stream to a new file.
        /// </summary>
        public static void CopyToFile(Stream stream, string fileName)
        {
            using var file = File.Create(fileName);
            stream.CopyTo(file);
        }

        /// <summary>
        /// Writes the rest of the stream to a new file.
        /// </summary>
        public static async Task CopyToAsync(this Stream stream, string fileName)
        {
            await using var file = File.Create(fileName);
            await stream.CopyToAsync(file);
        }

        /// <summary>
        /// The processor whose Type matches, ignoring case, or null.
        /// </summary>
        public static IJobProcessor GetJobProcessorByType(this IEnumerable<IJobProcessor> processors, string type)
        {
            return processors.FirstOrDefault(p => string.Equals(p.Type, type, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Signals a semaphore used as an event: releases it unless it is already signalled.
        /// </summary>
        public static void Set(this SemaphoreSlim semaphore)
        {
            try
            {
                semaphore.Release();
            }
            catch (SemaphoreFullException)
            {
            }
        }

        /// <summary>
        /// The first value of an attribute as text, or null when the entry lacks it.
        /// </summary>
        public static string GetPropertyValue(this SearchResultEntry entry, string name)
        {
            var attribute = entry.Attributes[name];
            if (attribute == null || attribute.Count == 0)
                return null;
            return attribute.GetValues(typeof(string)).FirstOrDefault() as string;
        }

        public static Task<DirectoryResponse> SendRequestAsync(this LdapConnection connection, DirectoryRequest request)
        {
            return Task.Factory.FromAsync(
                (callback, state) => connection.BeginSendRequest(request, PartialResultProcessing.NoPartialResultSupport, callback, state),
                connection.EndSendRequest, null);
        }
    }
}
