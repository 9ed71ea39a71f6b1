/*
 * Service names as string constants, not an enum; const values are copied into calling code when
 * it compiles, so matches are done by text.
 */
using System.Data.Common;

namespace GartaRix.Integration.Service.Models
{
    public static class ServiceType
    {
        public const string Mail = "Mail";
        public const string Epic = "Epic";
        public const string Fcl = "Fcl";
        public const string Ipp = "Ipp";
        public const string Pdf = "Pdf";
    }
}
