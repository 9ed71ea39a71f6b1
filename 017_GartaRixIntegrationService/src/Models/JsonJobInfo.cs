using GartaRix.Imaging.Pdf;

namespace GartaRix.Integration.Service.Models
{
    /// <summary>
    /// A JSON job file: { "faxjob": { "recipients": [...], "attachments": [...], ... } }.
    /// </summary>
    public class JsonJobInfo
    {
        public JsonFaxJob? FaxJob { get; set; }
    }

    public class JsonFaxJob
    {
        public List<Recipient> Recipients { get; set; } = new();
        public List<Attachment> Attachments { get; set; } = new();
        public string LocalId { get; set; }
        public string CallerId { get; set; }
        public string Tag { get; set; }
        public string TZ { get; set; }
        /// <summary>Cover page template file.</summary>
        public string CoverPageFile { get; set; }
        /// <summary>Cover page fields.</summary>
        public CoverPageModel CoverPage { get; set; }
        /// <summary>Address for the delivery notification mail.</summary>
        public string Email { get; set; }
    }
}
