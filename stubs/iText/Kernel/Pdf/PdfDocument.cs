// Stands in for iText 7's iText.Kernel.Pdf.PdfDocument (package itext7, not served): the
// constructors and members that 014 and 017 call. The work is handed on to iTextSharp.LGPLv2.Core:
// reading with its PdfReader, changing pages and form fields with its PdfStamper, writing layout
// content with its Document and PdfWriter, and copying pages with its PdfCopyFields.
using System;
using System.Collections.Generic;
using System.IO;
using iText.Kernel.Geom;
using Sharp = iTextSharp.text.pdf;
using SharpText = iTextSharp.text;

namespace iText.Kernel.Pdf
{
    public class PdfDocument : IDisposable
    {
        private readonly PdfReader _reader;
        private readonly PdfWriter _writer;
        private readonly Sharp.PdfReader _source;
        private readonly Sharp.PdfStamper _stamper;
        private readonly MemoryStream _stamperOutput;
        // Pages of a new document, in order: copied pages, or the content written through a Layout.Document.
        private readonly List<Part> _parts = new List<Part>();
        private PageSize _defaultPageSize = PageSize.DEFAULT;
        private bool _closeReader = true;
        private bool _closeWriter = true;
        private bool _closed;

        private sealed class Part
        {
            public byte[] Pdf;
            public int From;
            public int To;
            public MemoryStream Layout;
        }

        /// <summary>A new document, written to the writer when closed.</summary>
        public PdfDocument(PdfWriter writer)
        {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        /// <summary>An existing document, read only.</summary>
        public PdfDocument(PdfReader reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
            _source = new Sharp.PdfReader(reader.Bytes);
        }

        /// <summary>An existing document whose changes are written to the writer when closed.</summary>
        public PdfDocument(PdfReader reader, PdfWriter writer) : this(reader)
        {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
            _stamperOutput = new MemoryStream();
            _stamper = new Sharp.PdfStamper(_source, _stamperOutput);
        }

        internal Sharp.PdfReader Source => _source;

        internal Sharp.PdfStamper Stamper => _stamper;

        internal byte[] SourceBytes => _reader?.Bytes;

        internal PageSize DefaultPageSize => _defaultPageSize;

        public void SetDefaultPageSize(PageSize pageSize) => _defaultPageSize = pageSize ?? PageSize.DEFAULT;

        public void SetCloseWriter(bool closeWriter) => _closeWriter = closeWriter;

        public void SetCloseReader(bool closeReader) => _closeReader = closeReader;

        public int GetNumberOfPages()
        {
            if (_source != null) return _source.NumberOfPages;
            var count = 0;
            foreach (var part in _parts)
                count += part.Layout == null ? part.To - part.From + 1 : 0;
            return count;
        }

        /// <summary>Pages are numbered from 1.</summary>
        public PdfPage GetPage(int pageNumber)
        {
            if (_source == null) throw new InvalidOperationException("A new document has no readable pages.");
            if (pageNumber < 1 || pageNumber > _source.NumberOfPages)
                throw new ArgumentOutOfRangeException(nameof(pageNumber), "Requested page number " + pageNumber + " is out of bounds.");
            return new PdfPage(this, pageNumber);
        }

        /// <summary>One more than the highest object number.</summary>
        public int GetNumberOfPdfObjects() => _source?.XrefSize ?? 0;

        public PdfObject GetPdfObject(int number) =>
            number < (_source?.XrefSize ?? 0) ? PdfObject.Wrap(_source.GetPdfObject(number)) : null;

        /// <summary>Copies pages from..to (from 1) to the end of a new document.</summary>
        public void CopyPagesTo(int pageFrom, int pageTo, PdfDocument toDocument)
        {
            if (_reader == null) throw new InvalidOperationException("Only pages of a read document can be copied.");
            if (toDocument._source != null) throw new InvalidOperationException("Pages can only be copied into a new document.");
            if (pageFrom < 1 || pageTo > GetNumberOfPages() || pageFrom > pageTo) return;
            toDocument._parts.Add(new Part { Pdf = _reader.Bytes, From = pageFrom, To = pageTo });
        }

        /// <summary>Begins the content written through a Layout.Document; it takes its place after the pages copied so far.</summary>
        internal Sharp.PdfWriter StartLayout(SharpText.Document document)
        {
            if (_source != null) throw new InvalidOperationException("Layout is only supported on a new document.");
            var part = new Part { Layout = new MemoryStream() };
            _parts.Add(part);
            var writer = Sharp.PdfWriter.GetInstance(document, part.Layout);
            writer.CloseStream = false;
            return writer;
        }

        public void Close()
        {
            if (_closed) return;
            _closed = true;

            if (_stamper != null)
            {
                _stamper.Writer.CloseStream = false;
                _stamper.Close();
                _writer.Write(_stamperOutput.ToArray());
            }
            else if (_writer != null)
            {
                _writer.Write(Assemble());
            }

            _source?.Close();
            if (_writer != null && _closeWriter) _writer.Close();
            if (_reader != null && _closeReader) _reader.Close();
        }

        public void Dispose() => Close();

        private byte[] Assemble()
        {
            if (_parts.Count == 1 && _parts[0].Layout != null)
                return _parts[0].Layout.ToArray();
            if (_parts.Count == 0)
                throw new InvalidOperationException("Document has no pages.");

            // PdfCopyFields keeps the form fields of the pages it copies, with their values.
            using var output = new MemoryStream();
            var copy = new Sharp.PdfCopyFields(output);
            foreach (var part in _parts)
            {
                var reader = new Sharp.PdfReader(part.Layout?.ToArray() ?? part.Pdf);
                var from = part.Layout == null ? part.From : 1;
                var to = part.Layout == null ? part.To : reader.NumberOfPages;
                var pages = new List<int>();
                for (var p = from; p <= to; p++) pages.Add(p);
                copy.AddDocument(reader, pages);
            }
            copy.Close();
            return output.ToArray();
        }
    }
}
