/*
 * A named license paired with a LicenseInfo that holds its count.
 */
using GartaRix.Core;

namespace GartaRix.Domain
{
    public class LicenseInfo
    {
        public int Licenses { get; set; }
    }

    public class Licenses
    {
        public string Name { get; set; }
        public LicenseInfo Info { get; set; }
    }
}
