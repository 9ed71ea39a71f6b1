/*
 * Reads a line-based control file of "key: value" pairs into a JobInfo holding recipient dial
 * numbers, attachment paths and a tag. IsValidJobFile is a quick text check that both required
 * keys appear, and ParseJobFile then reads the stream one line at a time. This processor never
 * writes status or receive output, so those methods always return false.
 */
using GartaRix.Client;
using GartaRix.Integration.Service.Models;
using Microsoft.Extensions.Logging;

namespace GartaRix.Integration.Service.Processors;

/// <summary>
/// A job processor that reads and processes the contents of a CTL control file.
/// </summary>
public class CtrlJobProcessor : IJobProcessor
{
    public string Name => "Lexis Nexis";

    public string Type => "Ctl";

    public bool ServiceOnly => false;

    public bool EmailNotify => false;

    public string[] FileExtensions => new[] { "ctl" };

    private readonly ILogger _logger;

    public CtrlJobProcessor(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Returns true only when both key markers occur somewhere in the text, since line structure
    /// isn't checked here. A null text throws inside the try and ends as false.
    /// </summary>
    public bool IsValidJobFile(string text)
    {
        try 
        {
            if (text.Contains("recipientAddress:") && text.Contains("filename:"))
            {
                return true;                
            }
        }
        catch
        {
            // dump invalid
        }
        return false;
    }

    public JobInfo ParseJobFile(Stream stream, string jobFile)
    {
        JobInfo jobInfo = new JobInfo();
        try
        {
            // leaveOpen keeps the caller's stream open after the reader is disposed.
            using (var reader = new StreamReader(stream, detectEncodingFromByteOrderMarks: true, leaveOpen: true))
            {
                string? currentLine;
                while ((currentLine = reader.ReadLine()) != null)
                {
                    if (currentLine.Length > 0 )
                    {
                        // A count of 2 keeps everything after the first colon as the value, so
                        // "filename: C:\jobs\a.pdf" gives key "filename" and value "
                        // C:\jobs\a.pdf" with its drive colon intact.
                        var parts = currentLine.Split(new[] { ':' }, 2);
                        if (parts.Length > 1)
                        {
                            // Keys match exactly and case-sensitively, so keys with leading spaces
                            // or other spellings are skipped, as are lines with no colon.
                            switch (parts[0])
                            {
                                case "recipientAddress":
                                    // Every recipientAddress line adds one more recipient, and
                                    // duplicates are kept.
                                    jobInfo.Recipients.Add(new Recipient { DialNumber = parts[1].Trim() });
                                    break;
                                case "filename":
                                    var attachment = new Attachment { FileName = parts[1].Trim(), DeleteWhenDone = true };

                                    // if only the file name exists, assume it is at the same path as the control file
                                    string? DirectoryName = Path.GetDirectoryName(attachment.FileName);
                                    // A bare name such as "a.pdf" has an empty directory name, so
                                    // it is joined to the control file's folder. Paths that
                                    // already have a directory are kept as given.
                                    if (DirectoryName != null && DirectoryName.Length == 0)
                                    {
                                        attachment.FileName = Path.Combine(Path.GetDirectoryName(jobFile)!, attachment.FileName);
                                    }

                                    jobInfo.Attachments.Add(attachment);
                                    break;
                                case "trackingKey":
                                    // A later trackingKey line overwrites an earlier one.
                                    jobInfo.Tag = parts[1].Trim();
                                    break;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The error is only logged, so a failure partway through still returns the recipients
            // and attachments read before it.
            _logger.LogError("control file parse failed: " + ex.Message);
        }
        return jobInfo;
    }

    public bool CreateStatusFile(FaxStatus status, Outbox item, ServiceProperties serviceProps, string outputFile)
    {
        // no information required at this time
        return false;
    }

    /// <summary>
    /// Status output is not produced for control files, so this always completes with false.
    /// </summary>
    public async Task<bool> CreateStatusAsync(FaxStatus status, Outbox item, ServiceProperties serviceProps, string outputFile)
    {
        return await Task.FromResult(false);
    }

    public bool CreateReceiveFile(FaxReceive receive, string outputFile, bool dataFile = true)
    {
        // no information required at this time
        return false;
    }
}
