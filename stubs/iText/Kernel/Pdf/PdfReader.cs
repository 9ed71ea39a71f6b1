// Stands in for iText 7's iText.Kernel.Pdf.PdfReader and ReaderProperties (package itext7, not
// served): the constructors and SetCloseStream that 014 and 017 call. The PDF bytes are read in
// whole; PdfDocument parses them with iTextSharp.LGPLv2.Core.
using System;
using System.IO;
using iText.IO.Source;

namespace iText.Kernel.Pdf
{
    public class ReaderProperties
    {
    }

    public class PdfReader : IDisposable
    {
        private readonly Stream _stream;
        private bool _closeStream = true;

        public PdfReader(IRandomAccessSource source, ReaderProperties properties)
        {
            Bytes = RandomAccessSourceReader.ReadAll(source);
        }

        /// <summary>Reads the stream from its current position; it is closed with the reader unless SetCloseStream(false).</summary>
        public PdfReader(Stream stream)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            Bytes = ms.ToArray();
        }

        public PdfReader(string filename)
        {
            Bytes = File.ReadAllBytes(filename);
        }

        internal byte[] Bytes { get; }

        public void SetCloseStream(bool closeStream) => _closeStream = closeStream;

        public void Close()
        {
            if (_closeStream) _stream?.Dispose();
        }

        public void Dispose() => Close();
    }
}
