/*
 * Wraps an analysis run: status text, created and updated times, and an optional result.
 */
namespace GartaRix.Domain.FormsRecognizer;

public class AnalyzeFormResult
{
    public string? Status { get; set; }
    public DateTime CreatedDateTime { get; set; }
    public DateTime LastUpdatedDateTime { get; set; }
    public AnalyzeResult? AnalyzeResult { get; set; }
}
