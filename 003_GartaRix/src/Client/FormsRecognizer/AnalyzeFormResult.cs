/*
 * Top-level analysis response: a status string, creation and last-update times, and the nested
 * AnalyzeResult holding the extracted content.
 */
using System;

namespace GartaRix.Client.FormsRecognizer
{
    //
    // Summary:
    //     Main message body returned.
    public class AnalyzeFormResult
    {
        public string Status { get; set; }

        public DateTime CreatedDateTime { get; set; }

        public DateTime LastUpdatedDateTime { get; set; }

        public AnalyzeResult AnalyzeResult { get; set; }

        public AnalyzeFormResult()
        {
        }
    }
}
