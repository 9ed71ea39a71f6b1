/*
 * Plain string properties describing a device enrollment request; Properties is carried as a
 * single string.
 */
namespace GartaRix.Enrollment
{
    public class DeviceEnrollment 
    {
        public string Id { get; set; }

        public string Description { get; set; }

        public string RequestId { get; set; }

        public string Profile { get; set; }

        public string Signature { get; set; }

        public string Properties { get; set; }
    }
}
