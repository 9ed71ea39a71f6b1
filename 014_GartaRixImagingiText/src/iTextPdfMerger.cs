using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GartaRix.Imaging.Pdf;
using iText.Kernel.Pdf;

namespace GartaRix.Imaging.iText
{
    /// <summary>
    /// Merges PDFs into one, their pages in input order.
    /// </summary>
    public class iTextPdfMerger : IPdfMerger
    {
        public byte[] Merge(IEnumerable<byte[]> inputPdfs)
        {
            using var outputStream = new MemoryStream();
            Merge(inputPdfs.Select(pdf => (Stream)new MemoryStream(pdf)), outputStream);
            return outputStream.ToArray();
        }

        /// <summary>
        /// The input streams are read from their positions and closed; the output stream stays open.
        /// </summary>
        public void Merge(IEnumerable<Stream> inputStreams, Stream outputStream)
        {
            if (outputStream == null) throw new ArgumentNullException(nameof(outputStream));

            var writer = new PdfWriter(outputStream);
            writer.SetCloseStream(false);
            using var outputDoc = new PdfDocument(writer);
            foreach (var inputStream in inputStreams)
            {
                using var inputDoc = new PdfDocument(new PdfReader(inputStream));
                inputDoc.CopyPagesTo(1, inputDoc.GetNumberOfPages(), outputDoc);
            }
        }
    }
}
