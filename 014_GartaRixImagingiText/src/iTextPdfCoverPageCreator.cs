/*
 * Fills the AcroForm fields of a cover-page PDF template from a CoverPageModel. It can also put
 * the filled cover page in front of another PDF. Every overload funnels into ReplaceFormFields,
 * which matches field names case-insensitively, writes the filled document and closes it. On any
 * exception ReplaceFormFields logs the error and returns false. The two-document overloads first
 * fill the template into a temporary memory stream. They then reopen it and copy its pages,
 * followed by the input's pages, into the output through Merge.
 */
using System;
using System.IO;
using GartaRix.Imaging.Pdf;
using System.Collections.Generic;
using GartaRix.Extensions;
using GartaRix.IO;
using iText.Commons.Actions.Processors;
using iText.Forms;
using iText.Forms.Fields;
using iText.IO.Source;
using iText.IO.Util;
using iText.Kernel.Actions.Events;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Extgstate;
using Microsoft.Extensions.Logging;

namespace GartaRix.Imaging.iText
{
     /// <summary>
     /// Fax format cover page data generator
     /// </summary>
     public class iTextPdfCoverPageCreator : IPdfCoverPageCreator
     {
          /// <summary>
          /// Shared by all instances, since both are created once with default settings.
          /// </summary>
          private static readonly RandomAccessSourceFactory _randomAccessSourceFactory = new RandomAccessSourceFactory();
          private static readonly ReaderProperties _readerProperties = new ReaderProperties();
          private readonly IMemoryStreamFactory _memoryStreamFactory;
          private readonly ILogger<iTextPdfCoverPageCreator> _logger;

          public iTextPdfCoverPageCreator(IMemoryStreamFactory memoryStreamFactory, ILogger<iTextPdfCoverPageCreator> logger)
          {
               _memoryStreamFactory = memoryStreamFactory ?? throw new ArgumentNullException(nameof(memoryStreamFactory));
               _logger = logger ?? throw new ArgumentNullException(nameof(logger));
          }

          /// <inheritdoc />
          public ReadOnlySpan<byte> Create(ReadOnlySpan<byte> coverPageData, CoverPageModel model)
          {
               // The span is copied to an array because the random-access source is built from a
               // byte array.
               using var reader = new PdfReader(_randomAccessSourceFactory.CreateSource(coverPageData.ToArray()), _readerProperties);
               // The tag names this caller to the memory stream factory.
               using (var ms = _memoryStreamFactory.Create("coverpagecreator-create"))
               using (var w = new PdfWriter(ms))
               {
                    // Keeps ms open after the document closes the writer, so its bytes can still
                    // be read below.
                    w.SetCloseStream(false);
                    var pdf = new PdfDocument(reader, w);
                    // Relies on ReplaceFormFields closing the document, which flushes the output;
                    // if filling fails, no bytes are returned.
                    if (!ReplaceFormFields(pdf, model))
                         throw new InvalidOperationException("Cover page form filling failed.");
                    // The bytes are copied out while ms is still open, before the using block
                    // disposes it.
                    return ms.ToReadOnlySequence().ToArrayFast();
               }
          }

          /// <inheritdoc />
          public bool Create(string inputFilename, string outputFilename, CoverPageModel model)
          {
               // Opens the template from a file and writes the filled copy to outputFilename.
               using var reader = new PdfReader(inputFilename);
               using var writer = new PdfWriter(outputFilename);
               var pdf = new PdfDocument(reader, writer);
               // On success ReplaceFormFields has already closed the document; the reader and
               // writer are then disposed on return.
               return ReplaceFormFields(pdf, model);
          }

          /// <inheritdoc />
          public bool Create(Stream inputStream, Stream outputStream, CoverPageModel model, bool closeStreams = false)
          {
               using var reader = new PdfReader(inputStream);
               using var writer = new PdfWriter(outputStream);
               // With closeStreams false, the default, the caller's streams stay open after the
               // document closes.
               reader.SetCloseStream(closeStreams);
               writer.SetCloseStream(closeStreams);
               var pdf = new PdfDocument(reader, writer);
               return ReplaceFormFields(pdf, model);
          }

          /// <inheritdoc />
          public bool Create(string coverTemplateFilename, string inputFilename, string outputFilename, CoverPageModel model)
          {
               using var coverTemplateStream = new FileStream(coverTemplateFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
               using var inputStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
               // FileMode.Create truncates any existing output file.
               using var outputStream = new FileStream(outputFilename, FileMode.Create, FileAccess.Write, FileShare.Write);
               // Calls the stream overload with closeStreams left false; the using declarations
               // close the file streams.
               return Create(coverTemplateStream, inputStream, outputStream, model);
          }

          /// <inheritdoc />
          public bool Create(Stream coverTemplateStream, Stream inputStream, Stream outputStream, CoverPageModel model, bool closeStreams = false)
          {
               // The filled cover page goes to this temporary stream first, because it must be
               // read again as a separate PDF.
               using var tmp = new MemoryStream();
               // If filling fails nothing is written to outputStream and the merge is skipped.
               if (!Create(coverTemplateStream, tmp, model)) return false;

               // The filled bytes are reopened as a fresh stream so a new reader starts at
               // position 0.
               byte[] tmpToPdfBytes = tmp.ToArray();
               using var coverTemplateStream2 = new MemoryStream(tmpToPdfBytes);

               // These readers and the writer are not wrapped in using here, because Merge takes
               // ownership and disposes them.
               var coverTemplateReader = new PdfReader(coverTemplateStream2);
               var inputDocReader = new PdfReader(inputStream);
               var writer = new PdfWriter(outputStream);
               coverTemplateReader.SetCloseStream(closeStreams);
               inputDocReader.SetCloseStream(closeStreams);
               writer.SetCloseStream(closeStreams);
               // Unlike filling, a failure while merging is not caught, so it reaches the caller
               // as an exception.
               return Merge(coverTemplateReader, inputDocReader, writer);
          }

          /// <summary>
          /// Merge two PDF documents into a new one.
          /// </summary>
          /// <param name="templateReader">The reader for the soon to be template PDF</param>
          /// <param name="inputDocReader">The reader for the input PDF document</param>
          /// <param name="outputWriter">The writer for our output stream, this is where we feed them both in</param>
          private bool Merge(PdfReader templateReader, PdfReader inputDocReader, PdfWriter outputWriter)
          {
               // Disposal runs in reverse order: outputDoc closes first and writes the merged file
               // while both source documents are still open, then the two source documents, then
               // the writer and readers.
               using (templateReader)
               using (inputDocReader)
               using (outputWriter)
               {
                    using var templateDoc = new PdfDocument(templateReader);
                    using var inputDoc = new PdfDocument(inputDocReader);
                    using var outputDoc = new PdfDocument(outputWriter);
                    // The template pages are copied first, so the cover page comes before the
                    // input document; page ranges are 1-based and inclusive.
                    templateDoc.CopyPagesTo(1, templateDoc.GetNumberOfPages(), outputDoc);
                    inputDoc.CopyPagesTo(1, inputDoc.GetNumberOfPages(), outputDoc);
                    return true;
               }
          }

          /// <summary>
          /// Returns true only after the document has been closed and written; any exception is
          /// logged and turns into false.
          /// </summary>
          private bool ReplaceFormFields(PdfDocument pdf, CoverPageModel model)
          {
               try
               {
                    // Passing true creates an empty form when the template has none, so a template
                    // without fields still succeeds and is written unchanged.
                    var acroForm = PdfAcroForm.GetAcroForm(pdf, true);
                    IDictionary<string, PdfFormField> fields = acroForm.GetAllFormFields();

                    foreach (KeyValuePair<string, PdfFormField> item in fields)
                    {
                         // Names are lowercased before matching, so "SenderName" and "SENDERNAME"
                         // both hit the sendername case.
                         var fieldName = item.Key.ToLowerInvariant();
                         switch (fieldName)
                         {
                              case "sendername":
                                   // A blank model value leaves the template's existing field
                                   // value in place instead of clearing it.
                                   if (!string.IsNullOrWhiteSpace(model.SenderName))
                                        item.Value.SetValue(model.SenderName);
                                   break;

                              case "senderfaxnumber":
                                   if (!string.IsNullOrWhiteSpace(model.SenderFaxNumber))
                                        item.Value.SetValue(model.SenderFaxNumber);
                                   break;

                              case "senderphonenumber":
                                   if (!string.IsNullOrWhiteSpace(model.SenderPhoneNumber))
                                        item.Value.SetValue(model.SenderPhoneNumber);
                                   break;

                              case "recipientname":
                                   if (!string.IsNullOrWhiteSpace(model.RecipientName))
                                        item.Value.SetValue(model.RecipientName);
                                   break;

                              // Two field names are accepted for the recipient fax number.
                              case "faxnumber":
                              case "recipientfaxnumber":
                                   if (!string.IsNullOrWhiteSpace(model.RecipientFaxNumber))
                                        item.Value.SetValue(model.RecipientFaxNumber);
                                   break;

                              // The page count is always written, even when it is 0.
                              case "totalpages":
                              case "pagecount":
                              case "pages":
                                   item.Value.SetValue(model.TotalPages.ToString());
                                   break;

                              // With no date in the model, the current UTC time is used.
                              case "date":
                                   var dateTime = model.Date ?? DateTimeOffset.UtcNow;
                                   // A time zone takes precedence and is passed the format too.
                                   // Without one, a non-blank format is applied to the offset as
                                   // is. Otherwise only the date part is printed in the current
                                   // culture's short date form.
                                   var dateString =
                                        model.TimeZone != null
                                             ? dateTime.ToTimeZonedString(model.TimeZone, model.DateFormat)
                                             : !string.IsNullOrWhiteSpace(model.DateFormat)
                                                  ? dateTime.ToString(model.DateFormat)
                                                  : dateTime.Date.ToShortDateString();
                                   item.Value.SetValue(dateString);
                                   break;
                              case "comments":
                              case "message":
                                   if (!string.IsNullOrWhiteSpace(model.Message))
                                        item.Value.SetValue(model.Message);
                                   break;
                              case "subject":
                                   if (!string.IsNullOrWhiteSpace(model.Subject))
                                        item.Value.SetValue(model.Subject);
                                   break;
                         }

                         // Custom fields are checked after the switch, so a custom value stored
                         // under a standard field's lowercased name overrides it. The lookup uses
                         // the lowercased field name.
                         if (model.CustomFields.ContainsKey(fieldName))
                         {
                              var value = model.CustomFields[fieldName];
                              if (!string.IsNullOrWhiteSpace(value))
                                   item.Value.SetValue(value);
                         }
                    }

                    // Closing writes the filled document to the writer; the byte-based Create
                    // depends on this to have data in its memory stream.
                    pdf.Close();
                    return true;
               }
               catch (Exception e)
               {
                    // Logging here stands in for rethrowing, and callers only see the false
                    // result.
                    _logger.LogError(e, e.Message);
               }

               return false;
          }
     }
}
