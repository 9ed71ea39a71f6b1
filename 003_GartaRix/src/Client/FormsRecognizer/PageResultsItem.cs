using System.Collections.Generic;
using System.Linq;

namespace GartaRix.Client.FormsRecognizer
{
    //
    // Summary:
    //     List of pages analyzed from the document.
    public class PageResultsItem
    {
        /// <summary>
        /// Page number these tables belong to.
        /// </summary>
        public int Page { get; set; }

        public List<TablesItem> Tables { get; set; }
    }
}
