// Stands in for Syncfusion.Pdf's PdfDocument (not to be used): the PDF a renderer of this stand-in
// returns, as LibreOffice wrote it. Only Save and Dispose, which 020 calls.
using System;
using System.IO;

namespace Syncfusion.Pdf
{
    public class PdfDocument : IDisposable
    {
        private readonly byte[] _data;

        internal PdfDocument(byte[] data) => _data = data;

        /// <summary>Writes the PDF at the stream's position.</summary>
        public void Save(Stream stream) => stream.Write(_data, 0, _data.Length);

        public void Dispose()
        {
        }
    }
}
