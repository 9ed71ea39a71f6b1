/*
 * Carries an error code and message, either of which may be null.
 */
namespace GartaRix.Domain.FormsRecognizer;

public class AnalyzeError
{
    public string? Code { get; set; }
    public string? Message { get; set; }
}
