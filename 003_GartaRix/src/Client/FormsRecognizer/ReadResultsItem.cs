using System.Collections.Generic;
using System.Linq;

namespace GartaRix.Client.FormsRecognizer
{
    //
    // Summary:
    //     List of text extracted from the document via the recognition service.
    public class ReadResultsItem
    {
        /// <summary>
        /// Page number this text was read from.
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// Rotation of the page; Width and Height are measured in Unit.
        /// </summary>
        public double Angle { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// Extracted text lines for the page.
        /// </summary>
        public List<string> Text { get; set; }
    }
}
