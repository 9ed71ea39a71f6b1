/*
 * Row model for the Routes table, keyed by a string Id, whose ToString builds a display label.
 */
using GartaRix.Data.Mapping.Attributes;

namespace GartaRix.Integration.Service.Models;

[Table("Routes")]
public class Route
{
    [Key]
    public string? Id { get; set; }

    public string? Description { get; set; }
    
    public NotificationType Type { get; set; }

    public string? Path { get; set; }

    public PrintFormat Format { get; set; }

    public PrintForm Form { get; set; }

    public bool Enabled { get; set; }

    public DateTime CreatedOn { get; set; }

    /// <summary>
    /// Id "A" with Description "Main" gives "A (Main)". A null, empty or whitespace Description
    /// gives Id alone, which may be null.
    /// </summary>
    public override string ToString()
    {
        if (!string.IsNullOrWhiteSpace(Description))
        {
            return $"{Id} ({Description})";
        }
        
        return Id;
    }
}
