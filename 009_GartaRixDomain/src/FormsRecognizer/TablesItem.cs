/*
 * A table's row and column counts plus its list of cells.
 */
namespace GartaRix.Domain.FormsRecognizer;

public class TablesItem
{
    public int Rows { get; set; }
    public int Columns { get; set; }
    public List<CellsItem>? Cells { get; set; }
}
