/*
 * Pairs a labelled prompt with its result text and an integer cost.
 */
namespace GartaRix.Domain.FormsRecognizer;

public class InsightResultsItem
{
    public string? Label { get; set; }
    public string? Prompt { get; set; }
    public string? Result { get; set; }
    public int Cost { get; set; }
}
