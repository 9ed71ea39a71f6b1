/*
 * Reads GFI FaxMaker XML job files into a JobInfo and writes the matching status document.
 * ParseJobFile takes attachments, the uid tag and fax numbers from fixed XPath locations.
 * CreateStatusFile fills a fixed XML template whose description is a text template from
 * TemplatePath with its own placeholders. Receive files are written by the XML processor's code.
 */
using System.Security;
using System.Text;
using System.Xml;
using GartaRix.Client;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;

namespace GartaRix.Integration.Service.Processors;

/// <summary>
/// File Processor for GFI FaxMaker job files (&lt;faxmakerdata&gt; XML). The status file is a
/// &lt;faxmakerstatus&gt; document whose description comes from TemplatePath/faxmaker.ok or
/// faxmaker.err.
/// </summary>
public class GfiJobProcessor : IJobProcessor
{
    /// <summary>
    /// CreateStatusFile replaces the braced placeholders by plain string replacement. Each value is
    /// XML-escaped first, because the result is parsed as XML.
    /// </summary>
    private const string FaxStatusXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><faxmakerstatus><fax><errorcode>{errorcode}</errorcode><description>{description}</description><uid>{uid}</uid><faxfile>{faxfile}</faxfile><recipient>{recipient}</recipient></fax></faxmakerstatus>";

    private readonly ILogger _logger;
    private readonly Settings _settings;

    public string Name => "GFI FaxMaker";
    public string Type => "FaxMaker";
    public bool ServiceOnly => false;
    public bool EmailNotify => false;
    public string[] FileExtensions => [ "xml" ];

    public GfiJobProcessor(ILogger logger, Settings settings)
    {
        _logger = logger;
        _settings = settings;
    }

    public bool IsValidJobFile(string text)
    {
        try
        {
            // All three markers must appear, matched case-sensitively. <attachment has no closing
            // bracket, so attributes on it still match. A null text ends as false.
            if (text.Contains("<faxmakerdata>")
                && text.Contains("<attachment")
                && text.Contains("<faxnumber>"))
            {
                return true;
            }
        }
        catch { }

        return false;
    }

    public JobInfo? ParseJobFile(Stream stream, string jobFile)
    {
        var output = new JobInfo();
        try
        {
            var doc = new XmlDocument();
            doc.Load(stream);

            // A well-formed document with another root yields an empty JobInfo rather than null.
            if (doc.DocumentElement!.Name == "faxmakerdata")
            {
                var attachments = doc.DocumentElement.SelectNodes("fields/attachment");
                if (attachments == null)
                {
                    _logger.LogError("attachment missing");
                    return null;
                }

                foreach (XmlNode attachment in attachments)
                {
                    output.Attachments.Add(new Attachment
                    {
                        FileName = attachment.InnerText,
                        DeleteWhenDone = true,
                    });
                }

                var tag = doc.DocumentElement.SelectSingleNode("fields/uid");
                if (tag != null)
                    output.Tag = tag.InnerText;

                var recipients = doc.DocumentElement.SelectNodes("recipients/fax/recipient");
                foreach (XmlNode recipient in recipients!)
                {
                    var number = recipient.SelectSingleNode("faxnumber");
                    if (number != null)
                        output.Recipients.Add(new Recipient { DialNumber = number.InnerText });
                }
            }
        }
        catch (Exception ex)
        {
            // Bad XML or a read failure is logged and the partly filled JobInfo is returned. Null
            // comes only from the attachment check above.
            _logger.LogError("parse file error: " + ex.Message);
        }
        return output;
    }

    public bool CreateStatusFile(FaxStatus status, Outbox item, ServiceProperties? serviceProps, string outputFile)
    {
        try
        {
            var data = new StringBuilder(FaxStatusXml);
            data.Replace("{errorcode}", ((int)status.FaxResult).ToString());
            data.Replace("{recipient}", SecurityElement.Escape(item.DialNumber));
            data.Replace("{uid}", SecurityElement.Escape(item.Tag));
            data.Replace("{faxfile}", SecurityElement.Escape(item.FileName));

            // The description template is read as ASCII, so bytes above 127 decode as '?'. A
            // missing template throws, and the method returns false.
            var desc = new StringBuilder(File.ReadAllText(Path.Combine(_settings.TemplatePath,
                status.FaxResult == FaxResult.Success ? "faxmaker.ok" : "faxmaker.err"), Encoding.ASCII));

            // A status without CompletedOn is dated now. The date is shown in Defaults.TZ, or in
            // machine local time when no zone is set or found. {timestamp} is always machine local
            // time.
            var completedOn = status.CompletedOn ?? DateTime.UtcNow;
            desc.Replace("{number}", item.DialNumber);
            desc.Replace("{date}", completedOn.ToLocalTimeZone(_settings.Defaults?.TZ).ToString("f"));
            // ConnectTime in seconds becomes minutes and seconds: 125 gives 02:05, and 6000 gives
            // 100:00 since minutes are not capped.
            desc.Replace("{duration}", string.Format("{0:d2}:{1:d2}", status.ConnectTime / 60, status.ConnectTime % 60));
            desc.Replace("{speed}", status.ConnectSpeed.ToString());
            desc.Replace("{remoteid}", status.RemoteId);
            desc.Replace("{pages}", status.PagesDelivered.ToString());
            desc.Replace("{timestamp}", DateTime.Now.ToString("f"));
            desc.Replace("{status}", status.FaxResult.ToString());
            desc.Replace("{jobid}", status.JobId.ToString());
            desc.Replace("{tag}", item.Tag);
            desc.Replace("{retries}", "0");
            desc.Replace("{linenumber}", "1");
            desc.Replace("{resolution}", "Fine");

            // The whole description is escaped once, after all replacements, so values put into it
            // are not escaped separately.
            data.Replace("{description}", SecurityElement.Escape(desc.ToString()));

            // Parsing checks that the filled template is well-formed before anything is written.
            // PreserveWhitespace makes Save write the document without reformatting.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(data.ToString());
            doc.Save(outputFile);
        }
        catch (Exception ex)
        {
            // Any failure, including a null item, is logged and gives false. True means the file
            // was saved.
            _logger.LogError("status file error: " + ex.Message);
            return false;
        }
        return true;
    }

    public Task<bool> CreateStatusAsync(FaxStatus status, Outbox? item, ServiceProperties? serviceProps, string outputFile)
    {
        return Task.FromResult(false);
    }

    /// <summary>
    /// The fax image and an XML data file, as the XML processor writes them.
    /// </summary>
    public bool CreateReceiveFile(FaxReceive receive, string outputFile, bool dataFile = true)
    {
        // Each call creates a new XmlJobProcessor with this processor's logger and settings.
        return new XmlJobProcessor(_logger, _settings).CreateReceiveFile(receive, outputFile, dataFile);
    }
}
