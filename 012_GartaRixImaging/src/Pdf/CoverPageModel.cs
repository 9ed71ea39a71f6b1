using System;
using System.Collections.Generic;

namespace GartaRix.Imaging.Pdf
{
    /// <summary>
    /// Values to merge into a fax cover page; every property is optional except CustomFields, which
    /// is never null.
    /// </summary>
    public class CoverPageModel
    {
        public CoverPageModel()
        {
            // Keys match case-insensitively, so "Company" and "company" refer to the same custom
            // field.
            CustomFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets or Sets the Recipient Name
        /// </summary>
        public string RecipientName { get; set; }

        /// <summary>
        /// Gets or Sets the recipient fax number
        /// </summary>
        public string RecipientFaxNumber { get; set; }

        /// <summary>
        /// Gets or Sets the date to appear on the cover page
        /// </summary>
        public DateTimeOffset? Date { get; set; }

        /// <summary>
        /// Gets or Sets the timezone for the date
        /// </summary>
        public TimeZoneInfo TimeZone { get; set; }

        /// <summary>
        /// Gets or Sets an optional date format string
        /// </summary>
        public string DateFormat { get; set; }

        /// <summary>
        /// Gets or Sets the Sende Name to appear on the cover page
        /// </summary>
        public string SenderName { get; set; }

        /// <summary>
        /// Gets or Sets the Sender Fax Number to appear on the cover page
        /// </summary>
        public string SenderFaxNumber { get; set; }

        /// <summary>
        /// Gets or Sets the Sender Phone Number to appear on the cover page
        /// </summary>
        public string SenderPhoneNumber { get; set; }

        /// <summary>
        /// Gets or Sets the free form message to appear on the cover
        /// page.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or Sets the total number of pages expected to receive
        /// </summary>
        public int TotalPages { get; set; }

        /// <summary>
        /// Gets or Sets the fax subject/title
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Gets a dictionary of arbitrary values to insert into the cover page
        /// </summary>
        public IDictionary<string, string> CustomFields { get; }
    }
}
