/*
 * Row model for the Inbox table, keyed by a Guid JobId. It holds one call's result, the called,
 * calling and remote numbers, connection time and speed, pages received and transaction type.
 */
using GartaRix.Client;
using GartaRix.Data.Mapping.Attributes;

namespace GartaRix.Integration.Service.Models;

[Table("Inbox")]
public class Inbox
{
    [Key] 
    public Guid JobId { get; set; }

    public DateTime ReceivedOn { get; set; }

    public FaxResult FaxResult { get; set; }

    [Column(32)] 
    public string? CalledNumber { get; set; }

    [Column(32)] 
    public string? CallingNumber { get; set; }

    [Column(32)]
    public string? RemoteId { get; set; }

    public int ConnectTime { get; set; }

    public int ConnectSpeed { get; set; }

    public int PagesReceived { get; set; }

    /// <summary>
    /// ServiceId is nullable here, unlike in Outbox and PrintJob, so a row may carry no service.
    /// </summary>
    public int? ServiceId { get; set; }

    public TransactionType TransactionType { get; set; }

    [Column(512)]
    public string? DocumentParams { get; set; }
}
