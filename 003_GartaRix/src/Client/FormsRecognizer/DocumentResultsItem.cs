/*
 * Output of one custom model: document type, model id, page range, extracted fields, and a
 * double-precision confidence for the type.
 */
using System.Collections.Generic;

namespace GartaRix.Client.FormsRecognizer
{
    //
    // Summary:
    //     List of custom models.
    public class DocumentResultsItem
    {
        public string DocType { get; set; }

        public string ModelId { get; set; }

        public List<int> PageRange { get; set; }

        public List<FieldItem> Fields { get; set; }

        public double DocTypeConfidence { get; set; }
    }
}
