/*
 * Holds a print job identifier together with its status text and optional error and warning
 * messages.
 */
namespace GartaRix.Integration.Service.Models
{
    public class EpicStatusResponse
    {
        public string PrintJobID { get; set; }
        public string Status { get; set; }
        public string ErrorMessage { get; set; }
        public string WarningMessage { get; set; }
    }
}
