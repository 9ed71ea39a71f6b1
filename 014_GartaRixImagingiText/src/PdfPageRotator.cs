/*
 * Reads a PDF from either a byte buffer or a seekable stream, to rotate one page or to report page
 * rotations. Each public overload only wraps its input in an iText random-access source and hands
 * it to a private worker, so the stream and memory paths share the same logic. Rotation returns a
 * new PDF as a byte buffer and leaves the input as it was. The query methods open the document for
 * reading only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GartaRix.Imaging.Pdf;
using iText.IO.Source;
using iText.Kernel.Pdf;

namespace GartaRix.Imaging.iText
{
    public class PdfPageRotator: IPdfPageRotator, IDocumentPageRotator
    {
        /// <summary>
        /// Rotates a page within a supplied document. 
        /// </summary>
        public ReadOnlyMemory<byte> RotatePage(ReadOnlyMemory<byte> document, int pageNumber, int degrees)
        {
            // Byte buffers are wrapped through the extension that builds a
            // ReadOnlyMemoryRandomAccessSource, which reads from the memory directly.
            return RotatePage(StaticRandomAccessSourceFactory.Factory.CreateSource(document), pageNumber, degrees);
        }
        public ReadOnlyMemory<byte> RotatePage(Stream stream, int pageNumber, int degrees)
        {
            // Unseekable streams are refused. The stream is rewound to the start below, so earlier
            // reads on it don't matter.
            if(!stream.CanSeek)
                throw new Exception("Stream must be seekable");

            stream.Position = 0;

            return RotatePage(StaticRandomAccessSourceFactory.Factory.CreateSource(stream), pageNumber, degrees);
        }
        public int GetPageRotation(ReadOnlyMemory<byte> document, int pageNumber)
        {
            return GetPageRotation(StaticRandomAccessSourceFactory.Factory.CreateSource(document), pageNumber);
        }
        public int GetPageRotation(Stream stream, int pageNumber)
        {
            if(!stream.CanSeek)
                throw new Exception("Stream must be seekable");

            stream.Position = 0;

            return GetPageRotation(StaticRandomAccessSourceFactory.Factory.CreateSource(stream), pageNumber);
        }
        public PageRotation[] GetAllRotatedPages(ReadOnlyMemory<byte> document)
        {
            return GetAllRotatedPages(StaticRandomAccessSourceFactory.Factory.CreateSource(document));
        }

        public PageRotation[] GetAllRotatedPages(Stream document)
        {
            if(!document.CanSeek)
                throw new Exception("Stream must be seekable");

            document.Position = 0;

            return GetAllRotatedPages(StaticRandomAccessSourceFactory.Factory.CreateSource(document));
        }

        /// <summary>
        /// Opens the source for reading and a MemoryStream for writing in one PdfDocument, so the
        /// result is a full copy of the file with the changed page. pageNumber is 1-based.
        /// </summary>
        private ReadOnlyMemory<byte> RotatePage(IRandomAccessSource source, int pageNumber, int degrees)
        {
            using (var memoryStream = new MemoryStream())
            using (var pdfReader = new PdfReader(source, StaticReaderProperties.Properties))
            using (var pdfWriter = new PdfWriter(memoryStream))
            using (var pdfDoc = new PdfDocument(pdfReader, pdfWriter))
            {
                if (pageNumber < 1 || pageNumber > pdfDoc.GetNumberOfPages())
                {
                    throw new ArgumentOutOfRangeException(nameof(pageNumber), "Invalid page number.");
                }

                var page = pdfDoc.GetPage(pageNumber);
                var currentRotation = page.GetRotation();
                // Adds to the existing rotation and wraps at 360: a page at 270 rotated by 180 is
                // stored as 90.
                page.SetRotation((currentRotation + degrees) % 360);
                // Closing flushes the rewritten file into memoryStream, so ToArray must come after
                // this to get the complete bytes.
                pdfDoc.Close();

                return memoryStream.ToArray();
            }

        }
        private int GetPageRotation(IRandomAccessSource source, int pageNumber) 
        {
            using (var pdfReader = new PdfReader(source, StaticReaderProperties.Properties))
            using (var pdfDoc = new PdfDocument(pdfReader))
            {
                // pageNumber is 1-based, as in iText.
                return pdfDoc.GetPage(pageNumber).GetRotation();
            }
        }
        private PageRotation[] GetAllRotatedPages(IRandomAccessSource source)
        {
            using (var pdfReader = new PdfReader(source, StaticReaderProperties.Properties))
            using (var pdfDoc = new PdfDocument(pdfReader))
            {
                var pages = new List<PageRotation>();
                // Pages are numbered from 1 to the page count inclusive.
                for (int i = 1; i <= pdfDoc.GetNumberOfPages(); i++)
                {
                    var page = pdfDoc.GetPage(i);
                    var pageRotation = page.GetRotation();
                    // Only rotated pages are reported, each with its 1-based number, so an
                    // unrotated document yields an empty array.
                    if (pageRotation != 0)
                        pages.Add(new PageRotation(i, pageRotation));
                }

                return pages.ToArray();
            }
        }
    }
}
