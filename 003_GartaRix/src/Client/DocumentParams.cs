/*
 * Describes a document carried with a received fax: type, length, hash and name.
 */
namespace GartaRix.Client
{
    public class DocumentParams
    {
        public string Type { get; set; }
        public int Length { get; set; }
        public string Hash { get; set; }
        public string Name { get; set; }
    }
}
