/*
 * One table cell's text, placed by its row and column.
 */
namespace GartaRix.Client.FormsRecognizer
{
    public class CellsItem
    {
        public int Row { get; set; }

        public int Column { get; set; }

        public string Text { get; set; }
    }
}
