/*
 * Builds a fax-style cover page as PDF. It fills a Word template's merge fields from a
 * CoverPageModel, saves the result as DOCX into a pooled stream, and passes those bytes to the
 * injected Word-to-PDF converter. The PDF bytes are written to the output. The span and file-name
 * overloads both hand off to the stream overload, which logs any failure and returns false; the
 * span overload turns that false into an exception.
 */
using System;
using System.IO;
using System.Linq;

using Microsoft.Extensions.Logging;

using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;

using GartaRix.Imaging.Pdf;
using GartaRix.IO;
using GartaRix.Extensions;

namespace GartaRix.Syncfusion
{
    class SyncfusionWordCoverPageCreator : IWordCoverPageCreator
    {
        readonly IWordToPdfConverter _wordToPdfConverter;
        readonly IMemoryStreamFactory _memoryStreamFactory;
        readonly ILogger<SyncfusionWordCoverPageCreator> _logger;

        public SyncfusionWordCoverPageCreator(IWordToPdfConverter wordToPdfConverter,
            IMemoryStreamFactory memoryStreamFactory, ILogger<SyncfusionWordCoverPageCreator> logger)
        {
            _wordToPdfConverter = wordToPdfConverter ?? throw new ArgumentNullException(nameof(wordToPdfConverter));
            _memoryStreamFactory = memoryStreamFactory ?? throw new ArgumentNullException(nameof(memoryStreamFactory));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// The template bytes go into pooled streams, and the PDF is copied to an array before
        /// those streams are disposed.
        /// </summary>
        public ReadOnlySpan<byte> Create(ReadOnlySpan<byte> coverPageData, CoverPageModel model)
        {
            using (var inputStream = _memoryStreamFactory.Create("wordcoverpagecreator-convert-input", coverPageData))
            using (var resultStream = _memoryStreamFactory.Create("wordcoverpagecreator-convert-output"))
            {
                if (!Create(inputStream, resultStream, model))
                    throw new InvalidOperationException("The word cover page could not be created.");

                return resultStream.ToReadOnlySequence().ToArrayFast();
            }
        }

        /// <summary>
        /// FileMode.Create overwrites any existing output file, so a failed merge leaves it empty.
        /// Errors opening either file happen outside the try below and are thrown, not returned as
        /// false.
        /// </summary>
        public bool Create(string inputFilename, string outputFilename, CoverPageModel model)
        {
            using (var inputStream = new FileStream(inputFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var outputStream = new FileStream(outputFilename, FileMode.Create, FileAccess.Write, FileShare.Write))
                return Create(inputStream, outputStream, model, true);
        }

        /// <summary>
        /// Streams are closed only on success with closeStreams set; after an exception both are
        /// left open.
        /// </summary>
        public bool Create(Stream inputStream, Stream outputStream, CoverPageModel model, bool closeStreams = false)
        {
            try
            {
                var document = new WordDocument(inputStream, global::Syncfusion.DocIO.FormatType.Automatic);

                // Keys and values are parallel arrays matched by index, so an edit to one needs
                // the same edit to the other. Several field names share a value, for example
                // totalpages, pages and pagecount all receive TotalPages.
                var keys = new[] {
                    "sendername",
                    "senderfaxnumber",
                    "senderphonenumber",
                    "recipientname",
                    "faxnumber",
                    "recipientfaxnumber",
                    "totalpages",
                    "pages",
                    "pagecount",
                    "date",
                    "comments",
                    "message",
                    "subject"
                };

                // With no Date the current UTC time is used. A TimeZone selects ToTimeZonedString
                // with DateFormat. Without one, a non-blank DateFormat such as "yyyy-MM-dd"
                // formats the value directly, and otherwise only the short date of the day part is
                // shown.
                var now = model.Date ?? DateTime.UtcNow;
                var date = model.TimeZone != null
                    ? now.ToTimeZonedString(model.TimeZone, model.DateFormat)
                    : !string.IsNullOrWhiteSpace(model.DateFormat)
                        ? now.ToString(model.DateFormat)
                        : now.Date.ToShortDateString();

                var values = new[] {
                    model.SenderName,
                    model.SenderFaxNumber,
                    model.SenderPhoneNumber,
                    model.RecipientName,
                    model.RecipientFaxNumber,
                    model.RecipientFaxNumber,
                    model.TotalPages.ToString(),
                    model.TotalPages.ToString(),
                    model.TotalPages.ToString(),
                    date,
                    model.Message,
                    model.Message,
                    model.Subject
                };

                // A null CustomFields makes the comparison false, so nothing is added. Keys are
                // sorted the same way twice so each value stays beside its key: a map of b→"2" and
                // a→"1" appends keys "a","b" and values "1","2".
                if (model.CustomFields?.Count > 0)
                {
                    keys = keys.Concat(model.CustomFields.Keys.OrderBy(x => x))
                        .ToArray();

                    values = values.Concat(model.CustomFields.Keys.OrderBy(x => x)
                        .Select(x => model.CustomFields[x]))
                        .ToArray();
                }

                document.MailMerge.Execute(keys, values);

                using (var tempStream = _memoryStreamFactory.Create())
                {
                    // Saving must happen before Close, since the merged content only exists in the
                    // open document.
                    document.Save(tempStream, global::Syncfusion.DocIO.FormatType.Docx);
                    document.Close();

                    tempStream.Position = 0;

                    var mweBuffer = tempStream.ToReadOnlySequence().ToArrayFast();
                    // Convert to PDF
                    var pdfBuffer = _wordToPdfConverter.ConvertToPdf(mweBuffer);

                    // The whole PDF is written at the output's current position, without flushing
                    // or rewinding.
                    outputStream.Write(pdfBuffer, 0, pdfBuffer.Length);
                }

                if (closeStreams)
                {
                    inputStream.Close();
                    outputStream.Close();
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure in loading, merging, saving or converting is reported as false after
                // logging.
                _logger.LogError(ex, "There was an error creating the word cover page");
                return false;
            }
        }
    }
}
