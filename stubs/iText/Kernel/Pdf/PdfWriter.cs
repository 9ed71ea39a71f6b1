// Stands in for iText 7's iText.Kernel.Pdf.PdfWriter (package itext7, not served): the
// constructors and SetCloseStream that 014 calls. PdfDocument writes the finished PDF here when it
// is closed.
using System;
using System.IO;

namespace iText.Kernel.Pdf
{
    public class PdfWriter : IDisposable
    {
        private bool _closeStream = true;

        public PdfWriter(Stream stream)
        {
            Stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        public PdfWriter(string filename)
        {
            Stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        internal Stream Stream { get; }

        public void SetCloseStream(bool closeStream) => _closeStream = closeStream;

        internal void Write(byte[] pdf)
        {
            Stream.Write(pdf, 0, pdf.Length);
            Stream.Flush();
        }

        public void Close()
        {
            if (_closeStream) Stream.Dispose();
        }

        public void Dispose() => Close();
    }
}
