// Stands in for iText 7's iText.Kernel.Pdf.Canvas.Parser.PdfTextExtractor (package itext7, not
// served): GetTextFromPage, called by 017's PdfJobProcessor. The text is taken out with PdfPig.
using iText.Kernel.Pdf.Canvas.Parser.Listener;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using Pig = UglyToad.PdfPig;

namespace iText.Kernel.Pdf.Canvas.Parser
{
    public static class PdfTextExtractor
    {
        /// <summary>The page's text in content order.</summary>
        public static string GetTextFromPage(PdfPage page, ITextExtractionStrategy strategy)
        {
            var bytes = page.Document.SourceBytes;
            using var document = Pig.PdfDocument.Open(bytes);
            return ContentOrderTextExtractor.GetText(document.GetPage(page.Number), true);
        }
    }
}
