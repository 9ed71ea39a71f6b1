/*
 * Groups everything extracted from a document: per-page read text, page tables, custom-model
 * fields, errors and insights. The empty constructor leaves every list null, so readers must check
 * before iterating.
 */
using System;
using System.Collections.Generic;

namespace GartaRix.Client.FormsRecognizer
{
    //
    // Summary:
    //     Dictionary that contains the resulting extracted content.
    public class AnalyzeResult
    {
        public string Version { get; set; }

        public List<ReadResultsItem> ReadResults { get; set; }

        public List<PageResultsItem> PageResults { get; set; }

        public List<DocumentResultsItem> DocumentResults { get; set; }

        public List<AnalyzeError> Errors { get; set; }

        public List<InsightResultsItem> InsightResults { get; set; }

        public AnalyzeResult()
        {
        }
    }
}
