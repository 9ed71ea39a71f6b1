// Stands in for iText 7's iText.Kernel.Pdf.Canvas.Parser.Listener.ITextExtractionStrategy and
// SimpleTextExtractionStrategy (package itext7, not served), as 017's PdfJobProcessor uses them:
// created and handed to PdfTextExtractor, which does the extraction.
namespace iText.Kernel.Pdf.Canvas.Parser.Listener
{
    public interface ITextExtractionStrategy
    {
    }

    public class SimpleTextExtractionStrategy : ITextExtractionStrategy
    {
    }
}
