/*
 * One field found by a custom model, with name, type, text and page; Confidence is decimal here,
 * unlike the double elsewhere.
 */
using System;
using System.Linq;

namespace GartaRix.Client.FormsRecognizer
{
    //
    // Summary:
    //     Fields detected from custom models.
    public class FieldItem
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Text { get; set; }

        public int Page { get; set; }

        public decimal Confidence { get; set; }
    }
}
