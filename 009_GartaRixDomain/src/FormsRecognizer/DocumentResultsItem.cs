/*
 * One recognized document: type, model id, covered page numbers, extracted fields and type
 * confidence.
 */
namespace GartaRix.Domain.FormsRecognizer;

public class DocumentResultsItem
{
    public string? DocType { get; set; }
    public string? ModelId { get; set; }
    public List<int>? PageRange { get; set; }
    public List<FieldItem>? Fields { get; set; }
    public double DocTypeConfidence { get; set; }
}
