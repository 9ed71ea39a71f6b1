/*
 * Holds the fields for a fax cover page: recipient and sender names and numbers, subject, message
 * and total page count. Date is nullable, so it can be left unset.
 */
using System;
using GartaRix.Core;

namespace GartaRix.Domain
{
    public class CoverPageParams
    {
        public string Id { get; set; }
        public string RecipientName { get; set; }
        public string RecipientFaxNumber { get; set; }
        public DateTime? Date { get; set; }
        public string SenderName { get; set; }
        public string SenderFaxNumber { get; set; }
        public string SenderPhoneNumber { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public int TotalPages { get; set; }
    }
}
