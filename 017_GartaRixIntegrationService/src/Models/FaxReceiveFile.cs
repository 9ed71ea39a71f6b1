/*
 * Groups what is recorded about one received transmission, with no logic. That covers its job Guid
 * and result, connection and page figures, and the numbers on both ends. It also covers when and
 * on which device it arrived, the file name it was stored as, its transaction type, document
 * parameters and the forms-recognizer analysis result.
 */
using System;
using GartaRix.Client;
using GartaRix.Client.FormsRecognizer;

namespace GartaRix.Integration.Service.Models
{
    public class FaxReceiveFile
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
        public string FileName { get; set; }
        public int DeviceId { get; set; }
        public TransactionType TransactionType { get; set; }
        public DocumentParams DocumentParams { get; set; }
        public AnalyzeFormResult AnalyzeFormResult { get; set; }
    }
}
