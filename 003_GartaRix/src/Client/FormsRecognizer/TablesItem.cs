/*
 * A table's row and column counts together with its list of cells.
 */
using System.Collections.Generic;

namespace GartaRix.Client.FormsRecognizer
{
    public class TablesItem
    {
        public int Rows { get; set; }

        public int Columns { get; set; }

        public List<CellsItem> Cells { get; set; }
    }
}
