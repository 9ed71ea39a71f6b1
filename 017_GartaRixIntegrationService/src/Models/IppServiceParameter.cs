/*
 * String constants that name request parameters: user name, document format, printer URI and job
 * name.
 */
namespace GartaRix.Integration.Service.Models
{
    public static class IppServiceParameter
    {
        public const string RequestingUserName = "user-name";
        public const string DocumentFormat = "format"; // IPP 1.1
        public const string PrinterUri = "uri";
        public const string JobName = "job-name";
    }
}
