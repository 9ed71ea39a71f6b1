/*
 * Data of a received fax, filled by JSON deserialization of REST inbox replies and of pushed
 * FaxReceive data. Value-type fields such as JobId and ReceivedOn take their defaults (an empty
 * Guid, DateTime.MinValue) when the JSON omits them.
 */
using System;
using GartaRix.Client.FormsRecognizer;

namespace GartaRix.Client
{
    /// <summary>
    /// An incoming fax; FaxImage is only filled when the image was asked for.
    /// </summary>
    public class FaxReceive
    {
        public Guid JobId { get; set; }
        public FaxResult FaxResult { get; set; }
        public int ConnectTime { get; set; }
        public int ConnectSpeed { get; set; }
        public int PagesReceived { get; set; }
        public string RemoteId { get; set; }
        public string CalledNumber { get; set; }
        public string CallingNumber { get; set; }
        public DateTime ReceivedOn { get; set; }
        public byte[] FaxImage { get; set; }
        public TransactionType TransactionType { get; set; }
        public DocumentParams DocumentParams { get; set; }
        public AnalyzeFormResult AnalyzeFormResult { get; set; }
    }
}
