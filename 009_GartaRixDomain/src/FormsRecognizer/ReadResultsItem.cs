/*
 * Read output for one page: rotation angle, width and height in the given unit, and text lines.
 */
namespace GartaRix.Domain.FormsRecognizer;

public class ReadResultsItem
{
    public int Page { get; set; }
    public double Angle { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public string? Unit { get; set; }
    public List<string>? Text { get; set; }
}
