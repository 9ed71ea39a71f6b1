/*
 * Enrollment response carrying the device token and its signature string.
 */
namespace GartaRix.Enrollment
{
    public class DeviceEnrollmentResult
    {
        public string DeviceToken { get; set; }

        public string Signature { get; set; }
    }
}
