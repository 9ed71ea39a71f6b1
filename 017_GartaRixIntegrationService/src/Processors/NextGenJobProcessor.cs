/*
 * Reads NextGen .fmi job files into a JobInfo. These are INI-style files with [section] headers
 * and key=value lines. Keys are matched case-insensitively and taken from every section. UniqueId
 * becomes the tag, each FaxNumber adds a recipient, and FileType=pdf adds a PDF attachment that
 * sits beside the job file. Parsing is the only operation supported: status, async status and
 * receive output all return false.
 */
using GartaRix.Client;
using GartaRix.Integration.Service.Models;

namespace GartaRix.Integration.Service.Processors;

/// <summary>
/// File Processor for NextGen fax files
/// </summary>
public class NextGenJobProcessor : IJobProcessor
{
    private readonly ILogger _logger;

    public string Name => "NextGen";
    public string Type => "Fmi";
    public bool ServiceOnly => false;
    public bool EmailNotify => false;
    public string[] FileExtensions => [ "fmi" ];

    public NextGenJobProcessor(ILogger logger)
	{
		_logger = logger;
	}

    public bool IsValidJobFile(string text)
    {
        try
        {
            // All four markers are matched case-sensitively. A file that lacks any one of them is
            // not treated as a NextGen job.
            if (text.Contains("[Fax]") && text.Contains("UniqueId") && text.Contains("[To]") && text.Contains("FaxNumber"))
                return true;
        }
        catch { }

        return false;
    }

    public JobInfo ParseJobFile(Stream stream, string jobFile)
    {
        var job = new JobInfo();
        try
        {
            // leaveOpen keeps the caller's stream usable after the reader is disposed.
            using var sr = new StreamReader(stream, leaveOpen: true);
            var line = string.Empty;
            while((line = sr.ReadLine()) != null)
            {
                if (line.Length == 0)
                    continue;
                // Section headers are skipped, so a key is recognized no matter which section it
                // appears in.
                if (line[0] == '[')
                    continue;
                // A line with more than one '=' splits into three or more parts and is ignored.
                // For example, "FaxNumber=1=2" adds no recipient.
                var keyValue = line.Split('=');
                if (keyValue.Length != 2)
                    continue;
                switch(keyValue[0].Trim().ToLower())
                {
                    case "uniqueid":
                        job.Tag = keyValue[1].Trim();
                        break;
                    case "filetype":
                        // The attachment is taken to be the job file with its extension changed,
                        // so "job.fmi" becomes "job.pdf". It is marked for deletion once done. Any
                        // other file type adds no attachment.
                        if (string.Compare(keyValue[1].Trim(), "pdf", ignoreCase: true) == 0)
                            job.Attachments.Add(new Attachment { FileName = Path.ChangeExtension(jobFile, ".pdf"), DeleteWhenDone = true });
                        break;
                    case "faxnumber":
                        // Every FaxNumber line adds its own recipient, so a repeated key sends to
                        // several numbers.
                        job.Recipients.Add(new Recipient { DialNumber = keyValue[1].Trim() });
                        break;
                }
            }
        }
        catch(Exception ex)
        {
            // A read failure is logged, and the job is returned with whatever was parsed before
            // the failure.
            _logger?.LogError("parse file error: " + ex.Message);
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
