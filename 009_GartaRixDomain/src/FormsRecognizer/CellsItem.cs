/*
 * One table cell: its row and column position and nullable text.
 */
namespace GartaRix.Domain.FormsRecognizer;

public class CellsItem
{
    public int Row { get; set; }
    public int Column { get; set; }
    public string? Text { get; set; }
}
