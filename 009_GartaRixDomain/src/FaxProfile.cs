/*
 * Describes a fax profile's capabilities: enrollment and registration-page switches, downsampling,
 * and supported formats, resolutions and page widths as string arrays. The open-ended Options
 * dictionary holds any further settings keyed by name.
 */
using System.Collections.Generic;

namespace GartaRix.Domain
{
    public class FaxProfile
    {
        public string Profile { get; set; }
        public string Class { get; set; }
        public bool Enrollment { get; set; }
        public bool RegPage { get; set; }
        public bool Downsampling { get; set; }
        public string RegImage { get; set; }
        public string InstUrl { get; set; }
        public string[] Formats { get; set; }
        public string[] Resolutions { get; set; }
        public string[] PageWidths { get; set; }
        public IDictionary<string, object> Options { get; set; }
    }
}
