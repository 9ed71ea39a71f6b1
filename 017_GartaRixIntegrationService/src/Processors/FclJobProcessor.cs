/*
 * Turns an FCL job file into one JobInfo. ParseJobFile stores the commands of each
 * {{begin}}…{{end}} block by command word and gathers every other line as fax text. At {{end}} it
 * adds the block's recipient and attachment when both a fax and an attach command are present. The
 * gathered text becomes a temporary PDF through the converter, or a text file without one, and is
 * attached with the delete flag. The status and receive members write nothing and return false.
 */
using GartaRix.Client;
using GartaRix.Imaging.Pdf;
using GartaRix.Integration.Service.Models;
using Microsoft.AspNetCore.DataProtection;

namespace GartaRix.Integration.Service.Processors;

/// <summary>
/// File Processor for RightFax FCL job files: {{begin}}, {{fax number}}, {{attach "file" delete}},
/// {{user1 tag}}, {{end}}; other lines are the fax text.
/// </summary>
public class FclJobProcessor : IJobProcessor
{
    private readonly ILogger _logger;
    private readonly ITextToPdfConverter? _pdfConverter;

    public string Name => "RightFax FCL";
    public string Type => "Fcl";
    public bool ServiceOnly => false;
    public bool EmailNotify => false;
    public string[] FileExtensions => [ "fcl" ];

    /// <summary>
    /// With a converter the fax text is attached as a PDF, else as a text file.
    /// </summary>
    public FclJobProcessor(ILogger logger, Settings settings, ITextToPdfConverter? pdfConverter, IDataProtector protector)
    {
        _logger = logger;
        _pdfConverter = pdfConverter;
    }

    public bool IsValidJobFile(string text)
    {
        try
        {
            // The culture-aware ignore-case compare also accepts {{BEGIN}}. A null text throws
            // here, and the empty catch turns that into false.
            if (text.Contains("{{begin}}", StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }
        }
        catch { }

        return false;
    }

    public JobInfo ParseJobFile(Stream stream, string jobFile)
    {
        var job = new JobInfo();
        try
        {
            // leaveOpen keeps the caller's stream open after the reader is disposed. A byte order
            // mark picks the encoding, else UTF-8.
            using var reader = new StreamReader(stream, detectEncodingFromByteOrderMarks: true, leaveOpen: true);
            var lines = new Dictionary<string, string[]>();
            StringWriter? section = null;
            string? line;

            while ((line = reader.ReadLine()) != null)
            {
                if (line.StartsWith("{{"))
                {
                    int pos = line.IndexOf("}}");
                    // A line is a command only when it starts with {{ and holds }} after the third
                    // character. {{}}, or a line with no }}, falls through and is kept as fax
                    // text. For {{fax 123}}, pos is 9 and the command text is "fax 123", split
                    // into [fax, 123].
                    if (pos > 2)
                    {
                        line = line.Substring(2, pos - 2);
                        _logger.LogDebug("parse: " + line);

                        var parts = line.Split(' ');
                        if (parts.Length == 0) continue;

                        switch (parts[0].ToLower())
                        {
                            case "begin":
                                // Clears the collected commands only. Text gathered before
                                // {{begin}} stays in section and becomes part of this block's
                                // text.
                                lines.Clear();
                                break;

                            case "end":
                                if (section != null)
                                {
                                    section.Flush();
                                    var textFile = CreateTextAttachment(section.ToString());
                                    // Add throws when the block already holds an attach command,
                                    // which ends parsing in the catch below.
                                    lines.Add("attach", [ "attach", "\"" + textFile + "\"", "delete" ]);
                                    // the next job block has its own text
                                    section = null;
                                }

                                if (lines.Count <= 0) continue;

                                // Blocks lacking a fax or attach command are dropped. Recipients
                                // and attachments of all complete blocks accumulate in the one
                                // JobInfo, and Tag ends as the user1 of the last block that has
                                // one.
                                if (lines.ContainsKey("fax") && lines.ContainsKey("attach"))
                                {
                                    var fax = lines["fax"];
                                    var attach = lines["attach"];

                                    job.Recipients.Add(new Recipient { DialNumber = fax[1] });

                                    if (lines.TryGetValue("user1", out var user))
                                        job.Tag = user[1];

                                    job.Attachments.Add(new Attachment
                                    {
                                        FileName = attach[1].Replace("\"", ""),
                                        DeleteWhenDone = attach.Length > 2 && string.Compare(attach[2], "delete", true) == 0
                                    });
                                }

                                lines.Clear();
                                break;

                            case "attach":
                            case "fax":
                            case "notifyhost":
                            case "user1":
                            case "winsecid":
                            case "font":
                            case "lm":
                                // Each word is stored with its whole split line, so index 1 is the
                                // first argument. Other commands are ignored, and a command
                                // repeated inside one block makes Add throw.
                                lines.Add(parts[0].ToLower(), parts);
                                break;
                        }

                        continue;
                    }
                }

                // Any non-command line, including an empty one, starts or extends the block's
                // text.
                section ??= new StringWriter();
                section.WriteLine(line);
            }
        }
        catch (Exception ex)
        {
            // A failure is logged and the job parsed so far is returned, not null.
            _logger.LogError("parse file error: " + ex.Message);
        }
        return job;
    }

    private string CreateTextAttachment(string text)
    {
        if (_pdfConverter == null)
        {
            var textFile = ContentPath.GetTempFileName("txt");
            File.WriteAllText(textFile, text);
            return textFile;
        }
        var pdfFile = ContentPath.GetTempFileName("pdf");
        using (var output = File.Create(pdfFile))
            _pdfConverter.ConvertToPdf(text, output);
        return pdfFile;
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
