using System.Text.Json.Serialization;
using TimeZoneInfo = System.TimeZoneInfo;

namespace GartaRix.Domain
{
    /// <summary>
    /// Represents a time zone
    /// </summary>
    public class TimeZone
    {
        /// <summary>
        /// The unique ID of the time zone
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The IANA ID of the time zone
        /// </summary>
        public string IanaId { get; set; }

        /// <summary>
        /// The Microsoft ID of the time zone
        /// </summary>
        public string MicrosoftId { get; set; }

        /// <summary>
        /// The name of the time zone
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The current UTC offset of the time zone
        /// </summary>
        public int UtcOffset { get; set; }

        /// <summary>
        /// The ISO 3166 Alpha2 country code of the UTC offset
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Sentinel value to indicate if this time zone should be included in a list of time zones
        /// </summary>
        public bool Include { get; set; }

        /// <summary>
        /// The abbreviation for the base/standard time zone
        /// </summary>
        public string Abbreviation { get; set; }

        /// <summary>
        /// The abbreviation for the alternate/daylight time zone
        /// </summary>
        public string AbbreviationDst { get; set; }
    }
}
