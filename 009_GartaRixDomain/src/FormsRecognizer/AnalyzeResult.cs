/*
 * Groups an analysis run's outputs by kind (insights, read text, page tables, document fields and
 * errors), each as a nullable list.
 */
namespace GartaRix.Domain.FormsRecognizer;

public class AnalyzeResult
{
    public string? Version { get; set; }
    public List<InsightResultsItem>? InsightResults { get; set; }
    public List<ReadResultsItem>? ReadResults { get; set; }
    public List<PageResultsItem>? PageResults { get; set; }
    public List<DocumentResultsItem>? DocumentResults { get; set; }
    public List<AnalyzeError>? Errors { get; set; }
}
