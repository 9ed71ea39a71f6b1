/*
 * Reads a PDF only to count its pages, from either a byte span or a caller's stream.
 */
using System;
using System.Linq;
using System.IO;
using GartaRix.Imaging.Pdf;
using iText.Kernel.Pdf;
using iText.IO.Source;

namespace GartaRix.Imaging.iText
{
     internal class iTextPdfPageCountProvider : IPdfPageCountProvider
     {
          private static readonly RandomAccessSourceFactory _randomAccessSourceFactory = new RandomAccessSourceFactory();
          private static readonly ReaderProperties _readerProperties = new ReaderProperties();

          public int GetPageCount(ReadOnlySpan<byte> data)
          {
               // The reader is closed with the document when doc is disposed.
               var reader = new PdfReader(_randomAccessSourceFactory.CreateSource(data.ToArray()), _readerProperties);
               using var doc = new PdfDocument(reader);
               return doc.GetNumberOfPages();
          }

          public int GetPageCount(Stream stream)
          {
               var reader = new PdfReader(stream);
               using var doc = new PdfDocument(reader);
               // Keeps the caller's stream open when the document is disposed; the span overload
               // has no such need.
               doc.SetCloseReader(false);
               return doc.GetNumberOfPages();
          }
     }
}
