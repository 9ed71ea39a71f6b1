/*
 * Plain data holders for fax requests and results. WelsaRixClient fills them by deserializing a
 * JSON response body with JavaScriptSerializer, which binds JSON keys to these property names, or
 * by copying fields from the message details XML that the web service returns. They hold no logic,
 * so a renamed property no longer binds to its JSON key.
 */
using System;
using System.Xml.Serialization;
using GartaRix.Client;

namespace GartaRix.Web.Rest
{
	#region [ Fax Status ]

	public class FaxStatus
	{
		public string JobId { get; set; }
		public FaxResult FaxResult { get; set; }
		public FaxState State { get; set; }
		public string DialNumber { get; set; }
		public int PagesDelivered { get; set; }
		public int ConnectTime { get; set; }
		public int ConnectSpeed { get; set; }
		public string RemoteId { get; set; }
		public string Tag { get; set; }
		/// <summary>
		/// Stays null unless GetFaxStatus parses a CompleteDate, which it tries only when the
		/// result is not InProgress.
		/// </summary>
		public DateTime? CompletedOn { get; set; }
		public DateTime? DeliveredOn { get; set; }
	}
	#endregion

	#region [ Fax Account ]
	public class FaxAccount
	{
		public string Account { get; set; }
		public int AccountId { get; set; }
		public int Country { get; set; }
		public string Name { get; set; }
		public bool Enabled { get; set; }
		public int Ports { get; set; }
		public int Numbers { get; set; }
		public string[] Features { get; set; }
	}
	#endregion

	#region [ Fax Event ]
	public class FaxEventStatus
	{
		/// <summary>
		/// WaitForFaxEvents returns an instance with all three flags false when its request throws
		/// or the status is not OK.
		/// </summary>
		public bool FaxReceived { get; set; }
		public bool FaxCompleted { get; set; }
		public bool FaxStatus { get; set; }
	}
	#endregion

	#region [ Send ]
	public class FaxSend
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
	}
	#endregion

	#region [ Receive ]
	public class DocumentParams
	{
		public string Type { get; set; }
		public int Length { get; set; }
		public string Hash { get; set; }
		public string Name { get; set; }
	}

	public class FaxReceive
	{
		public string JobId { get; set; }
		public FaxResult FaxResult { get; set; }
		public int ConnectTime { get; set; }
		public int ConnectSpeed { get; set; }
		public int PagesReceived { get; set; }
		public string RemoteId { get; set; }
		public string CalledNumber { get; set; }
		public string CallingNumber { get; set; }
		/// <summary>
		/// Not nullable, so an unfilled fax reads as DateTime.MinValue.
		/// </summary>
		public DateTime ReceivedOn { get; set; }
		/// <summary>
		/// Base64 of the TIF bytes downloaded for the transaction; GetNextUnreadFax sets it only
		/// when download is true.
		/// </summary>
		public string FaxImage { get; set; }
		public int DeviceId { get; set; }
		public TransactionType TransactionType { get; set; }
		public DocumentParams DocumentParams { get; set; }
	}
	#endregion

	#region [ Results ]

	public class PendingFaxResult
	{
		public int PendingFaxes { get; set; }
		public int AvailableChannels { get; set; }
	}

	public class UnreadFaxResult
	{
		public int UnreadFaxes { get; set; }
	}

	#endregion

}
