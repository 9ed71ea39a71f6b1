/*
 * Pairs a recipient's display name with the number to dial.
 */
namespace GartaRix.Integration.Service.Models
{
    public class Recipient
    {
        public string Name { get; set; }
        public string DialNumber { get; set; }
    }
}
