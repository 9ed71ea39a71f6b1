/*
 * Row model for the SentItems table. The key is the Guid JobId, and the row holds dialing,
 * connection, page and delivery details plus five free user strings.
 */
using GartaRix.Client;
using GartaRix.Data.Mapping.Attributes;

namespace GartaRix.Integration.Service.Models;

[Table("SentItems")]
public class SentItem
{
    /// <summary>
    /// Id carries no Key attribute, so it is a plain column, and rows are identified by JobId.
    /// </summary>
    public int Id { get; set; }

    [Key]
    public Guid JobId { get; set; }

    public DateTime ScheduledOn { get; set; }

    public DateTime CompletedOn { get; set; }

    public FaxResult FaxResult { get; set; }

    [Column(32)]
    public string? DialNumber { get; set; }

    [Column(32)]
    public string? RemoteId { get; set; }

    public string? Tag { get; set; }

    [Column(32)]
    public string? LocalId { get; set; }

    [Column(32)]
    public string? CallerId { get; set; }

    public int DialAttempts { get; set; }

    public int ConnectTime { get; set; }

    public int ConnectSpeed { get; set; }

    /// <summary>
    /// Stored beside TotalPages, so a row records both the pages delivered and the pages in total.
    /// </summary>
    public int PagesDelivered { get; set; }

    public int TotalPages { get; set; }

    [Column(32)]
    public string? Processor { get; set; }

    /// <summary>
    /// Nullable while CompletedOn is not, so a row always has a completion time but may lack a
    /// delivery time.
    /// </summary>
    public DateTime? DeliveredOn { get; set; }

    public int? ServiceId { get; set; }

    /// <summary>
    /// User1 to User5 are nullable strings with no Column attribute.
    /// </summary>
    public string? User1 { get; set; }

    public string? User2 { get; set; }

    public string? User3 { get; set; }

    public string? User4 { get; set; }

    public string? User5 { get; set; }
}
