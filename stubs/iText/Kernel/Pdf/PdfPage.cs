// Stands in for iText 7's iText.Kernel.Pdf.PdfPage (package itext7, not served): GetRotation and
// SetRotation (014's PdfPageRotator), and the page handed to PdfTextExtractor (017). The /Rotate
// entry is read and written on iTextSharp.LGPLv2.Core's page dictionary.
using Sharp = iTextSharp.text.pdf;

namespace iText.Kernel.Pdf
{
    public class PdfPage
    {
        internal PdfPage(PdfDocument document, int number)
        {
            Document = document;
            Number = number;
        }

        internal PdfDocument Document { get; }

        internal int Number { get; }

        /// <summary>The page's /Rotate value (or the one it inherits), as 0, 90, 180 or 270.</summary>
        public int GetRotation() => Document.Source.GetPageRotation(Number);

        public PdfPage SetRotation(int degrees)
        {
            Document.Source.GetPageN(Number).Put(Sharp.PdfName.Rotate, new Sharp.PdfNumber(degrees));
            return this;
        }
    }
}
