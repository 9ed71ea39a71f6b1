/*
 * Treats a PDF as a fax job when the text on its first page contains an address marker. If so, it
 * attaches a temporary copy of the whole PDF. Two marker styles are read: "<tofaxnum:number>" with
 * an optional "<toname:name>", or "{{fax number}}" and "%%fax number%%". The text is extracted
 * with iText. If no marker is found, the job has no recipients and no attachment. Status output
 * writes the FaxStatus as JSON, while async status and receive output report false.
 */
using GartaRix.Client;
using GartaRix.IO;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas.Parser;
using iText.Kernel.Pdf.Canvas.Parser.Listener;

namespace GartaRix.Integration.Service.Processors;

/// <summary>
/// File Processor for gartaRix PDF fax files
/// </summary>
public class PdfJobProcessor : IJobProcessor
{
    private readonly ILogger _logger;

    public string Name => "gartaRix PDF";
    public string Type => "Pdf";
    public bool ServiceOnly => false;
    public bool EmailNotify => false;
    public string[] FileExtensions => [ "pdf" ];

    public PdfJobProcessor(ILogger logger)
	{
		_logger = logger;
	}

    public bool IsValidJobFile(string text)
    {
        try
        {
            // Any file that begins with the PDF signature counts as valid. Markers are checked
            // only later, in ParseJobFile.
            return text.StartsWith("%PDF");
        }
        catch { }
        return false;
    }

    public JobInfo ParseJobFile(Stream stream, string jobFile)
    {
        var job = new JobInfo();
        try
        {
            using var reader = new PdfReader(stream);
            using var pdf = new PdfDocument(reader);
            ITextExtractionStrategy its = new SimpleTextExtractionStrategy();
            // Only the first page is searched for markers.
            var pageText = PdfTextExtractor.GetTextFromPage(pdf.GetPage(1), its);
            int ix = pageText.IndexOf("<tofaxnum:", StringComparison.InvariantCultureIgnoreCase);
            if (ix >= 0)
            {
                // 10 is the length of "<tofaxnum:". For example, "<tofaxnum: 123>" gives ix2 at
                // '>', the substring " 123", and the dial number "123".
                int ix2 = pageText.IndexOf('>', ix + 10);
                string dial = pageText.Substring(ix + 10, ix2 - ix - 10).Trim();
                var rec = new Recipient { DialNumber = dial };
                ix = pageText.IndexOf("<toname:", StringComparison.InvariantCultureIgnoreCase);
                if (ix > 0)
                {
                    // 8 is the length of "<toname:". The name is cut out the same way as the
                    // number.
                    ix2 = pageText.IndexOf('>', ix + 8);
                    rec.Name = pageText.Substring(ix + 8, ix2 - ix - 8).Trim();
                }
                job.Recipients.Add(rec);
            }
            else
            {
                // The curly form is looked for first. The percent form is used only if no curly
                // marker exists.
                ix = pageText.IndexOf("{{fax ", StringComparison.InvariantCultureIgnoreCase);
                if (ix < 0)
                    ix = pageText.IndexOf("%%fax ", StringComparison.InvariantCultureIgnoreCase);
                if (ix >= 0)
                {
                    // The closing separator matches the opening one. Searching from ix + 2 skips
                    // the opening "%%" of the percent form. For "%%fax 123%%", the range from ix +
                    // 5 to end is " 123", which trims to "123".
                    string sep = pageText[ix] == '{' ? "}}" : "%%";
                    int end = pageText.IndexOf(sep, ix + 2);
                    var dial = pageText[(ix+5)..end].Trim();
                    job.Recipients.Add(new Recipient { DialNumber = dial });
                }
            }

            // Only a PDF that yields a recipient gets an attachment.
            if (job.Recipients.Any())
            {
                string temp = Path.GetTempFileName();
                // The stream is rewound because iText has already read it, and it is then copied
                // whole into a new temporary file. This needs a seekable stream. The copy is
                // awaited synchronously because this method is not async.
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyToAsync(temp).GetAwaiter().GetResult();
                job.Attachments.Add(new Attachment { FileName = temp, DeleteWhenDone = true });
            }
        }
        catch(Exception ex)
        {
            _logger?.LogError("parse file error: " + ex.Message);
        }
        return job;
    }

    public bool CreateStatusFile(FaxStatus status, Outbox? item, ServiceProperties? serviceProps, string outputFile)
    {
        try
        {
            // Only the status is serialized. The item and serviceProps arguments are ignored.
            File.WriteAllText(outputFile, status.SerializeObject());
        }
        catch(Exception ex)
        {
            _logger?.LogError("status file error: " + ex.Message);
            return false;
        }
        return true;
    }

    public Task<bool> CreateStatusAsync(FaxStatus status, Outbox? item, ServiceProperties? serviceProps, string outputFile)
    {
        // Status creation is not done asynchronously here and always reports false.
        return Task.FromResult(false);
    }

    public bool CreateReceiveFile(FaxReceive receive, string outputFile, bool dataFile = true)
    {
        // Received faxes are not written by this processor.
        return false;
    }
}
