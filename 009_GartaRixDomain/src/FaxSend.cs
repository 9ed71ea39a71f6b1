/*
 * Models outbound fax jobs from request to result. FaxSend holds a job's dial details and raw
 * image bytes. FaxSendParams carries the same fields without a job id and with the image as a
 * string. FaxSendResult and FaxStatus report the outcome of an attempt, and FaxSentData summarizes
 * a completed send with its cost. In the contract types only members marked as data members are
 * serialized, so FaxSend's header, options, cover-page and service settings stay outside the
 * contract.
 */
using System;
using System.Runtime.Serialization;
using GartaRix.Core;
using GartaRix.Domain.Services;

namespace GartaRix.Domain
{
    [DataContract]
    public class FaxSend : IHasDocument
    {
        [DataMember]
        public Guid JobId { get; set; }
        [DataMember]
        public string DialNumber { get; set; }
        [DataMember]
        public string LocalId { get; set; }
        [DataMember]
        public string CallerId { get; set; }
        [DataMember]
        public int TotalPages { get; set; }
        [DataMember]
        public int TimeZoneOffset { get; set; }
        [DataMember]
        public int Priority { get; set; }
        [DataMember]
        public string Tag { get; set; }
        [DataMember]
        public Byte[] FaxImage { get; set; }

        /// <summary>
        /// None of the members below are data members, so a data-contract round trip returns them
        /// with default values.
        /// </summary>
        public string TZ { get; set; }
        public string HeaderString { get; set; }
        public int Options { get; set; }
        public DocumentParams DocumentParams { get; set; }
        public int StartPage { get; set; }
        public string CoverPageId { get; set; }
        public CoverPageParams CoverPageParams { get; set; }
        public ServiceProperties ServiceProperties { get; set; }
    }

    /// <summary>
    /// Mirrors FaxSend without JobId and without data contract attributes. FaxImage is a string
    /// here instead of a byte array.
    /// </summary>
    public class FaxSendParams
    {
        public string DialNumber { get; set; }
        public string LocalId { get; set; }
        public string CallerId { get; set; }
        public int TotalPages { get; set; }
        public int TimeZoneOffset { get; set; }
        public int Priority { get; set; }
        public string Tag { get; set; }
        public string FaxImage { get; set; }

        public string TZ { get; set; }
        public string HeaderString { get; set; }
        public int Options { get; set; }
        public DocumentParams DocumentParams { get; set; }
        public int StartPage { get; set; }
        public string CoverPageId { get; set; }
        public CoverPageParams CoverPageParams { get; set; }
        public ServiceProperties ServiceProperties { get; set; }
    }

    [DataContract]
    public class FaxSendResult
    {
        [DataMember]
        public Guid JobId { get; set; }
        /// <summary>
        /// Result is a plain int here, while FaxStatus uses GartaRixResult.
        /// </summary>
        [DataMember]
        public int Result { get; set; }
        /// <summary>
        /// ResultString is not a data member, so only the numeric Result is serialized.
        /// </summary>
        public string ResultString { get; set; }
        [DataMember]
        public string DialNumber { get; set; }
        [DataMember]
        public int ConnectTime { get; set; }
        [DataMember]
        public int ConnectSpeed { get; set; }
        [DataMember]
        public string RemoteId { get; set; }
        [DataMember]
        public int PagesDelivered { get; set; }
        [DataMember]
        public string Tag { get; set; }
        /// <summary>
        /// ScheduledOn and DeliveredOn are nullable, so either can be absent.
        /// </summary>
        [DataMember]
        public DateTime? ScheduledOn { get; set; }
        [DataMember]
        public DateTime? DeliveredOn { get; set; }
    }

    /// <summary>
    /// Unlike FaxSendResult, its dates are non-nullable, and it adds the Onnet and Cost fields.
    /// </summary>
    [DataContract]
    public class FaxSentData
    {
        [DataMember]
        public Guid JobId { get; set; }
        [DataMember]
        public DateTime ScheduledOn { get; set; }
        [DataMember]
        public DateTime CompletedOn { get; set; }
        [DataMember]
        public string DialNumber { get; set; }
        [DataMember]
        public int PagesDelivered { get; set; }
        [DataMember]
        public string Onnet { get; set; }
        [DataMember]
        public decimal Cost { get; set; }
    }

    /// <summary>
    /// JobId is nullable here. OutboundNotification.JobId maps a null value to Guid.Empty.
    /// </summary>
    [DataContract]
    public class FaxStatus
    {
        string PushNotificationsMessageType => "FaxStatus";

        [DataMember]
        public Guid? JobId { get; set; }
        [DataMember]
        public GartaRixResult FaxResult { get; set; }
        /// <summary>
        /// State reports the channel state alongside the FaxResult code.
        /// </summary>
        [DataMember]
        public GartaRixChannelState State { get; set; }
        [DataMember]
        public string DialNumber { get; set; }
        [DataMember]
        public int PagesDelivered { get; set; }
        [DataMember]
        public int ConnectTime { get; set; }
        [DataMember]
        public int ConnectSpeed { get; set; }
        [DataMember]
        public string RemoteId { get; set; }
        [DataMember]
        public string Tag { get; set; }
        [DataMember]
        public DateTime? CompletedOn { get; set; }
        [DataMember]
        public DateTime? DeliveredOn { get; set; }
        /// <summary>
        /// AccountId and DeviceId are not data members, so they are not serialized.
        /// </summary>
        public int? AccountId { get; set; }
        public int? DeviceId { get; set; }
    }

}
