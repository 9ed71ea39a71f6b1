/*
 * Holds the details of one outgoing job: ids, time zone, page count, optional hold time, service
 * properties, attachments, recipients and cover page.
 */
using System;
using System.Collections.Generic;
using GartaRix.Client;
using GartaRix.Imaging.Pdf;

namespace GartaRix.Integration.Service.Models
{
    public class JobInfo
    {
        public string LocalId { get; set; }
        public string CallerId { get; set; }
        public string UserId { get; set; }
        public string Tag { get; set; }
        public string TZ { get; set; }
        public int TotalPages { get; set; }
        public DateTime? HoldUntil { get; set; }
        public ServiceProperties ServiceProperties { get; set; }
        public IList<Attachment> Attachments { get; set; }
        public IList<Recipient> Recipients { get; set; }
        public string CoverPage { get; set; }
        public CoverPageModel CoverPageModel { get; set; }

        /// <summary>
        /// Starts both lists empty, so callers can add attachments and recipients without checking
        /// for null first.
        /// </summary>
        public JobInfo()
        {
            Attachments = new List<Attachment>();
            Recipients = new List<Recipient>();
        }

        /// <summary>
        /// True only when a cover page name is non-empty and a model is also set. If either is
        /// missing, the result is false.
        /// </summary>
        public bool HasCoverPage => !string.IsNullOrEmpty(CoverPage) && CoverPageModel != null;
    }
}
