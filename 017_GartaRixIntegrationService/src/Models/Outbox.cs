/*
 * Row model for the Outbox table, keyed by an int Id. JobId is a separate nullable Guid column.
 */
using GartaRix.Data.Mapping.Attributes;

namespace GartaRix.Integration.Service.Models;

[Table("Outbox")]
public class Outbox
{
    [Key] 
    public int Id { get; set; }

    public DateTime ScheduledOn { get; set; }

    /// <summary>
    /// Nullable, so a row can have a ScheduledOn time with no HoldUntil.
    /// </summary>
    public DateTime? HoldUntil { get; set; }

    [Column(32)]
    public string? DialNumber { get; set; }

    public string? JobFile { get; set; }

    public string? FileName { get; set; }

    /// <summary>
    /// Nullable here but a plain bool on Attachment, so copying between them must pick a value for
    /// null.
    /// </summary>
    public bool? DeleteWhenDone { get; set; }

    [Column(32)]
    public string? CallerId { get; set; }

    [Column(32)]
    public string? LocalId { get; set; }

    public string? Tag { get; set; }

    [Column(32)]
    public string? TZ { get; set; }

    public int DialAttempts { get; set; }

    public int TotalPages { get; set; }

    [Column(32)]
    public string? Processor { get; set; }

    [Column(1024)]
    public string? ServiceProperties { get; set; }

    /// <summary>
    /// Nullable bool, so a row can hold true, false or no value.
    /// </summary>
    public bool? InUse { get; set; }

    public int ServiceId { get; set; }

    /// <summary>
    /// Nullable, unlike the Guid key columns of Inbox and SentItem.
    /// </summary>
    public Guid? JobId { get; set; }
}
