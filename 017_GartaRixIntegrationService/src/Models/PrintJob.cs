/*
 * Row model for the PrintJobs table, keyed by JobId, holding printer, format, print count and
 * service.
 */
using GartaRix.Data.Mapping.Attributes;

namespace GartaRix.Integration.Service.Models;

[Table("PrintJobs")]
public class PrintJob
{
    /// <summary>
    /// The key is a nullable Guid, so JobId can be unset.
    /// </summary>
    [Key] 
    public Guid? JobId { get; set; }

    public DateTime? HoldUntil { get; set; }

    public string? Printer { get; set; }

    public PrintFormat Format { get; set; }
    
    public int PrintCount { get; set; }

    public int ServiceId { get; set; }
}
