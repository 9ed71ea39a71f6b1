/*
 * One extracted field with name, type, text, page number and a decimal confidence.
 */
namespace GartaRix.Domain.FormsRecognizer;

public class FieldItem
{
    public string? Name { get; set; }
    public string? Type { get; set; }
    public string? Text { get; set; }
    public int Page { get; set; }
    public decimal Confidence { get; set; }
}
