/*
 * Reads Fujitsu NxManager XML job files into a JobInfo. In these files the root element holds page
 * elements, and each child element of a page carries a name and a value attribute. Only the first
 * page is read. A "Full Path" entry becomes a deletable attachment, entries whose names begin with
 * "Fax" become recipients, and the scanner device name becomes the tag. Status and receive output
 * are not produced.
 */
using GartaRix.Client;
using GartaRix.Integration.Service.Models;

namespace GartaRix.Integration.Service.Processors;

/// <summary>
/// File Processor for Fujitsu NxManager fax files
/// </summary>
public class NxmJobProcessor : IJobProcessor
{
    private readonly ILogger _logger;

    public string Name => "Fujitsu NxManager";
    public string Type => "Nxm";
    public bool ServiceOnly => false;
    public bool EmailNotify => false;
    public string[] FileExtensions => [ "nxm", "xml" ];

    public NxmJobProcessor(ILogger logger)
	{
		_logger = logger;
	}

    public bool IsValidJobFile(string text)
    {
        try
        {
            // The <root> and <page> tags must appear exactly as written, so "<page " followed by
            // attributes would not match. The attribute names are matched without regard to case.
            if (text.Contains("<root>") && text.Contains("<page>") && 
                text.Contains("name=\"Full Path", StringComparison.InvariantCultureIgnoreCase) &&
                text.Contains("name=\"Fax", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
        }
        catch { }
        return false;
    }

    /// <summary>
    /// Returns null only when the document has no page element. A parse exception instead returns
    /// the job as it stood at the time of the failure.
    /// </summary>
    public JobInfo? ParseJobFile(Stream stream, string jobFile)
    {
        var job = new JobInfo();
        try
        {
            var doc = new System.Xml.XmlDocument();
            doc.Load(stream);
            // The "page" XPath selects only page elements that are direct children of the document
            // element.
            var pages = doc.DocumentElement!.SelectNodes("page");
            if (pages == null || pages.Count < 1)
            {
                _logger?.LogError("no page data found");
                return null;
            }
            // Only the first page's child elements are read. Any further pages are ignored.
            foreach (System.Xml.XmlElement element in pages[0]!.ChildNodes)
            {
                var name = element.GetAttribute("name");
                if (name.Equals("Full Path", StringComparison.InvariantCultureIgnoreCase))
                    job.Attachments.Add(new Attachment { FileName = element.GetAttribute("value"), DeleteWhenDone = true});
                else if (name.StartsWith("Fax", StringComparison.InvariantCultureIgnoreCase))
                    job.Recipients.Add( new Recipient { DialNumber = element.GetAttribute("value") });
                else if (name.Equals("Scanner device name", StringComparison.InvariantCultureIgnoreCase))
                    job.Tag = element.GetAttribute("value");
            }
        }
        catch(Exception ex)
        {
            // The failure is logged, and a job is still returned rather than null.
            _logger?.LogError("parse job failure: " + ex.Message);
        }
        return job;
    }

    public bool CreateStatusFile(FaxStatus status, Outbox? item, ServiceProperties? serviceProps, string outputFile)
    {
        return false;
    }

    public Task<bool> CreateStatusAsync(FaxStatus status, Outbox? item, ServiceProperties? serviceProps, string outputFile)
    {
        return Task.FromResult(false);
    }

    public bool CreateReceiveFile(FaxReceive receive, string outputFile, bool dataFile = true)
    {
        return false;
    }
}
