/*
 * Models an inbound fax. FaxReceive holds the job, the result, the call details, the image bytes,
 * the document metadata and the form-analysis output, and it implements IHasDocument.
 * FaxReceivedData is a smaller summary with a download time and a cost. In FaxReceive only members
 * marked as data members are serialized. ResultString, RedirectNumber, ReferredId, DeviceTypeId,
 * AccountId and AdditionalProperties are not.
 */
using System;
using System.Runtime.Serialization;
using GartaRix.Core;
using GartaRix.Domain.FormsRecognizer;

namespace GartaRix.Domain
{
    [DataContract]
    public class FaxReceive : IHasDocument
    {
        string PushNotificationsMessageType => "FaxReceive";

        [DataMember]
        public Guid JobId { get; set; }

        [DataMember]
        public GartaRixResult FaxResult { get; set; }

        public string ResultString { get; set; }

        [DataMember]
        public int ConnectTime { get; set; }

        [DataMember]
        public int ConnectSpeed { get; set; }

        [DataMember]
        public int PagesReceived { get; set; }

        [DataMember]
        public string RemoteId { get; set; }

        [DataMember]
        public string CalledNumber { get; set; }

        [DataMember]
        public string CallingNumber { get; set; }

        public string RedirectNumber { get; set; }

        public string ReferredId { get; set; }

        [DataMember]
        public DateTime? ReceivedOn { get; set; }
        /// <summary>
        /// Raw image bytes. The property is null unless it is set.
        /// </summary>
        [DataMember]
        public Byte[] FaxImage { get; set; }
        /// <summary>
        /// Nullable device id. InboundNotification reads a null here as 0.
        /// </summary>
        [DataMember]
        public int? DeviceId { get; set; }
        public int? DeviceTypeId { get; set; }
           
        [DataMember]
        public TransactionType? TransactionType { get; set; }

        [DataMember]
        public DocumentParams DocumentParams { get; set; }

        // OCR information or any other JSON text about the fax
        [DataMember]
        public AnalyzeFormResult AnalyzeFormResult { get; set; }
        public int? AccountId { get; set; }
        public string AdditionalProperties { get; set; }
    }

    /// <summary>
    /// This class has no DataContract attribute, so the data contract serializer handles it as a
    /// plain type with all of its public properties.
    /// </summary>
    public class FaxReceivedData
    {
        [DataMember]
        public Guid JobId { get; set; }
        [DataMember]
        public DateTime ReceivedOn { get; set; }
        [DataMember]
        public DateTime DownloadOn { get; set; }
        [DataMember]
        public string CallingNumber { get; set; }
        [DataMember]
        public string CalledNumber { get; set; }
        [DataMember]
        public int PagesReceived { get; set; }
        [DataMember]
        public string Onnet { get; set; }
        /// <summary>
        /// The decimal type keeps base-10 amounts exact.
        /// </summary>
        [DataMember]
        public decimal Cost { get; set; }
    }
}
