/*
 * Plain data holder for one job: the number to dial, the job identifier, attachment names, a cover
 * page model and a status update URL.
 */
using System.Collections.Generic;
using GartaRix.Imaging.Pdf;

namespace GartaRix.Integration.Service.Models
{
    public class EpicDataModel
    {
        public string DialNumber { get; set; }
        public string JobId { get; set; }
        public IList<string> Attachments { get; set; }
        public CoverPageModel CoverPageModel { get; set; }
        public string StatusUpdateUrl { get; set; }
    }
}
