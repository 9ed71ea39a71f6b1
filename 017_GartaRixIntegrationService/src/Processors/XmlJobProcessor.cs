using GartaRix.Client;
using GartaRix.Imaging;
using GartaRix.Imaging.Pdf;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace GartaRix.Integration.Service.Processors;
/// <summary>
/// eFax XML format job file processor
/// </summary>
public class XmlJobProcessor : IJobProcessor
{
    private readonly ILogger _logger;
    private readonly Settings _settings;

    /// <summary>
    /// Name of processor
    /// </summary>
    public string Name => "gartaRix XML";
    /// <summary>
    /// Job processor type
    /// </summary>
    public string Type => "Xml";
    /// <summary>
    /// Service only processor, no settings UI
    /// </summary>
    public bool ServiceOnly => false;
    /// <summary>
    /// Show email notification options for XML processor
    /// </summary>
    public bool EmailNotify => true;
    /// <summary>
    /// list of valid file extensions
    /// </summary>
    public string[] FileExtensions => new string[] { "xml" };

    /// <summary>
    /// Parser for XML job files
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="settings"></param>
    public XmlJobProcessor(ILogger logger, Settings settings)
    {
        _logger = logger;
        _settings = settings;
    }

    /// <summary>
    /// Test text file for valid XML job format
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
#pragma warning disable CA1822 // Mark members as static
    public bool IsValidJobFile(string text)
#pragma warning restore CA1822 // Mark members as static
    {
        try
        {
            // Plain substring checks, with no XML parse. "<FaxJob>" must appear with no attributes
            // or namespace prefix. "<Attachment" has no closing bracket, so "<Attachments>" alone
            // is enough to match. A null text throws inside the try, and the method returns false.
            if (text.Contains("<FaxJob>") && text.Contains("<Recipient>") && text.Contains("<Attachment"))
            {
                return true;
            }
        }
        catch
        {
        }

        return false;
    }

    /// <summary>
    /// Parse job file
    /// </summary>
    /// <param name="stream">file stream</param>
    /// <param name="jobFile">filename with path</param>
    /// <returns></returns>
    public JobInfo ParseJobFile(Stream stream, string jobFile)
    {
        var jobInfo = new JobInfo();
        try
        {
            var doc = new XmlDocument();
            doc.Load(stream);

            // Any other root name returns an empty JobInfo and logs nothing.
            if (doc.DocumentElement.Name == "FaxJob")
            {
                // string
                jobInfo.LocalId = doc.DocumentElement.SelectSingleNode("LocalId")?.InnerText;
                jobInfo.CallerId = doc.DocumentElement.SelectSingleNode("CallerId")?.InnerText;
                jobInfo.Tag = doc.DocumentElement.SelectSingleNode("Tag")?.InnerText; //custom value
                jobInfo.TZ = doc.DocumentElement.SelectSingleNode("TZ")?.InnerText;
                // CoverPageFile is read even when there is no CoverPage element. In that case no
                // CoverPageModel is built.
                jobInfo.CoverPage = doc.DocumentElement.SelectSingleNode("CoverPageFile")?.InnerText;

                var email = doc.DocumentElement.SelectSingleNode("Email")?.InnerText;
                // With no Email element or an empty one, ServiceProperties is left as JobInfo sets
                // it and no mail notice is attached.
                if (!string.IsNullOrEmpty(email))
                {
                    jobInfo.ServiceProperties = new ServiceProperties
                    {
                        Service = "Mail",
                        Parameters = new Dictionary<string, object> { { "email", email } }
                    };
                }

                var recipientElems = doc.DocumentElement.SelectNodes("Recipients/Recipient");
                foreach (XmlNode recipientElem in recipientElems)
                {
                    // A Recipient without DialNumber throws here. The catch below then returns an
                    // empty JobInfo.
                    var recipient = new Recipient
                    {
                        DialNumber = recipientElem.SelectSingleNode("DialNumber").InnerText,
                        Name = recipientElem.SelectSingleNode("Name")?.InnerText,
                    };
                    jobInfo.Recipients.Add(recipient);
                }

                var attachmentElems = doc.DocumentElement.SelectNodes("Attachments/Attachment");
                // The path selects only child elements, so the XmlElement cast holds. An
                // Attachment without FileName throws in the same way as a recipient without
                // DialNumber.
                foreach (XmlElement attachmentElem in attachmentElems)
                {
                    bool delWhenDone = false;
                    var dwd = attachmentElem.SelectSingleNode("DeleteWhenDone")?.InnerText;
                    if (!string.IsNullOrEmpty(dwd))
                    {
                        // Only "true" in any case turns deletion on. "1" or "yes" leave it false.
                        delWhenDone = dwd.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                    }
                    var attachment = new Attachment
                    {
                        FileName = attachmentElem.SelectSingleNode("FileName").InnerText,
                        DeleteWhenDone = delWhenDone
                    };
                    jobInfo.Attachments.Add(attachment);
                }

                // cover page
                var coverPageElem = doc.DocumentElement.SelectSingleNode("CoverPage");
                if (coverPageElem != null)
                {
                    // The default cover page applies only when a CoverPage element exists and
                    // CoverPageFile is missing or empty.
                    if (string.IsNullOrEmpty(jobInfo.CoverPage))
                    {
                        jobInfo.CoverPage = _settings.DefaultCoverPage;
                    }

                    jobInfo.CoverPageModel = new CoverPageModel
                    {
                        SenderName = coverPageElem.SelectSingleNode("SenderName")?.InnerText,
                        SenderFaxNumber = coverPageElem.SelectSingleNode("SenderFaxNumber")?.InnerText,
                        SenderPhoneNumber = coverPageElem.SelectSingleNode("SenderPhoneNumber")?.InnerText,
                        Message = coverPageElem.SelectSingleNode("Message")?.InnerText,
                        Subject = coverPageElem.SelectSingleNode("Subject")?.InnerText,
                    };
                    var cfElems = coverPageElem.SelectNodes("CustomFields/CustomField");
                    if (cfElems != null)
                    {
                        foreach (XmlNode cfElem in cfElems)
                        {
                            // Name and Value are null when their child elements are missing.
                            jobInfo.CoverPageModel.CustomFields.Add(cfElem.SelectSingleNode("Name")?.InnerText, cfElem.SelectSingleNode("Value")?.InnerText);
                        }
                    }

                }
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged. The caller gets an empty JobInfo and must check it for
            // recipients and attachments.
            _logger.LogError("parse file error: " + ex.Message);
            return new JobInfo();
        }
        return jobInfo;
    }

    /// <summary>
    /// Create XML status file for outbound fax
    /// </summary>
    /// <param name="status">FaxStatus</param>
    /// <param name="item">Outbox</param>
    /// <param name="serviceProps">service properties</param>
    /// <param name="outputFile">output file path</param>
    /// <returns></returns>
    public bool CreateStatusFile(FaxStatus status, Outbox item, ServiceProperties serviceProps, string outputFile)
    {
        try
        {
            // Any exception is logged and reported as false, so callers never see it thrown.
            status.SerializeObject(outputFile);
        }
        catch (Exception ex)
        {
            _logger.LogError("status file error: " + ex.Message);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Status posts are not supported by this processor, always returns false
    /// </summary>
    /// <param name="status">FaxStatus</param>
    /// <param name="item">Outbox</param>
    /// <param name="serviceProps">service properties</param>
    /// <param name="outputFile">output file path</param>
    /// <returns></returns>
    public async Task<bool> CreateStatusAsync(FaxStatus status, Outbox item, ServiceProperties serviceProps, string outputFile)
    {
        // Always false, so callers that need a status record must use CreateStatusFile.
        return await Task.FromResult(false);
    }

    /// <summary>
    /// Create incoming fax file
    /// </summary>
    /// <param name="receive"></param>
    /// <param name="outputFile">output file path</param>
    /// <param name="dataFile">output xml meta file</param>
    /// <returns></returns>
    public bool CreateReceiveFile(FaxReceive receive, string outputFile, bool dataFile = true)
    {
        try
        {
            // The image extension comes from the image bytes, not from outputFile. For example,
            // "out/123.xml" with TIFF bytes gives "out/123.tif", and PDF bytes give "out/123.pdf".
            string faxFile = Path.ChangeExtension(outputFile, DocumentTools.IsTiff(receive.FaxImage) ? ".tif" : ".pdf");

            FaxReceiveFile faxReceiveFile = new()
            {
                JobId = receive.JobId,
                ReceivedOn = receive.ReceivedOn,
                FaxResult = receive.FaxResult,
                FileName = faxFile,
                CalledNumber = receive.CalledNumber,
                CallingNumber = receive.CallingNumber,
                RemoteId = receive.RemoteId,
                ConnectTime = receive.ConnectTime,
                ConnectSpeed = receive.ConnectSpeed,
                PagesReceived = receive.PagesReceived,
                TransactionType = receive.TransactionType,
                DocumentParams = receive.DocumentParams,
                AnalyzeFormResult = receive.AnalyzeFormResult,
            };

            // The image is written before the data file. If the image write fails, no data file is
            // written. If serialization fails, the image stays on disk and the method still
            // returns false.
            File.WriteAllBytes(faxFile, receive.FaxImage);
            if (dataFile)
            {
                faxReceiveFile.SerializeObject(outputFile);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("receive file error: " + ex.Message);
            return false;
        }
        return true;
    }
}
