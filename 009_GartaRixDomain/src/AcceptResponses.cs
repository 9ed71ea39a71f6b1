/*
 * Holds the ACCEPT response token as a compile-time string constant.
 */
namespace GartaRix.Domain
{
    public static class AcceptResponses
    {
        public const string Accept = "ACCEPT";
    }
}
