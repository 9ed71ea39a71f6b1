/*
 * Turns an XML print-job package into a fax job, then posts the fax outcome to a status URL
 * carried in that package. IsValidJobFile screens raw text for the expected tags. ParseJobFile
 * uses ParseFax to read the XML into an intermediate model, maps it onto a JobInfo, and stores the
 * status URL and job ID as the first service endpoint. CreateStatusAsync later reads that endpoint
 * back and posts a JSON status using credentials from settings. File-based status and receive
 * outputs are never produced.
 */
using GartaRix.Client;
using GartaRix.Imaging.Pdf;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Xml;

namespace GartaRix.Integration.Service.Processors;

/// <summary>
/// A job processor intended to call the Epic cloud service to retrieve an XML print job.
/// </summary>
public class EpicJobProcessor : IJobProcessor
{
    private readonly Microsoft.Extensions.Logging.ILogger _logger;
    private readonly Settings _settings;
    private readonly IDataProtector _protector;
    /// <summary>
    /// One client is reused for every status post, so its default headers are reset on each call
    /// rather than set once here.
    /// </summary>
    private readonly HttpClient _client;

    public string Name => "Epic Print Service";

    public string Type => "Eps";

    public bool ServiceOnly => true;

    public bool EmailNotify => false;

    public string[]? FileExtensions => null;

    public EpicJobProcessor(Microsoft.Extensions.Logging.ILogger logger, Settings settings, IDataProtector protector)
    {
        _logger = logger;
        _settings = settings;
        _protector = protector;
        _client = new HttpClient();
    }

    /// <summary>
    /// This processor doesn't process files from an endpoint directly, but still needs a method to be able to check the XML return package from the Epic Http Listener.
    /// </summary>
    public bool IsValidJobFile(string text)
    {
        // Only plain case-insensitive substring tests, not an XML parse. Tag order and nesting are
        // not checked. A null text throws inside the try and yields false.
        try
        {
            if (text.Contains("<Metadata", StringComparison.InvariantCultureIgnoreCase) &&
                text.Contains("<FaxNumber>", StringComparison.InvariantCultureIgnoreCase) &&
                text.Contains("<JobID>", StringComparison.InvariantCultureIgnoreCase) &&
                text.Contains("<Attachment", StringComparison.InvariantCultureIgnoreCase))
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

    /// <summary>
    /// Always returns a JobInfo, never null. If parsing fails or ParseFax returns null, the caller
    /// gets an empty instance with no recipients or attachments.
    /// </summary>
    public JobInfo ParseJobFile(Stream stream, string jobFile)
    {
        var jobInfo = new JobInfo();
        try
        {
            var epicFax = ParseFax(stream);
            if (epicFax != null)
            {
                _logger.LogInformation($"processing Epic job: {epicFax.JobId} => {epicFax.StatusUpdateUrl}");
                if (epicFax.CoverPageModel != null)
                {
                    // The cover page template comes from settings, while the per-job text comes
                    // from the parsed model.
                    jobInfo.CoverPage = Tools.GetDefaultCoverPage(_settings, useBackup: false);
                    jobInfo.CoverPageModel = epicFax.CoverPageModel;
                }

                // CreateStatusAsync reads Endpoints[0] and its PrintJobID parameter, so this
                // single endpoint and that key name must stay in step with it.
                jobInfo.ServiceProperties = new ServiceProperties
                {
                    Service = "Epic",
                    Endpoints = new List<ServiceProperties.Endpoint>
                    {
                        new ServiceProperties.Endpoint
                        {
                            Method = "post", Url = epicFax.StatusUpdateUrl, ContentType = "application/json",
                            Parameters = new Dictionary<string, object?>
                            {
                                { "PrintJobID", epicFax.JobId }
                            }
                        }
                    }.ToArray()
                };

                foreach (var att in epicFax.Attachments)
                {
                    // Each attachment entry is taken as-is from the XML text and marked for
                    // deletion after the job.
                    jobInfo.Attachments.Add(new Attachment { FileName = att, DeleteWhenDone = true });
                }
                // The job ID is kept both as the tag and in the endpoint parameters.
                jobInfo.Tag = epicFax.JobId;
                jobInfo.Recipients.Add(new Recipient { DialNumber = epicFax.DialNumber });
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Epic parse failed: {ex.Message}");
        }
        return jobInfo;
    }

    public bool CreateStatusFile(FaxStatus status, Outbox item, ServiceProperties serviceProps, string outputFile)
    {
        return false;
    }

    /// <summary>
    /// Returns true only for an HTTP 200 reply. Other success codes such as 201 or 204 count as
    /// failure, as do exceptions, a missing ClientId, or an item with no stored service properties.
    /// </summary>
    public async Task<bool> CreateStatusAsync(FaxStatus status, Outbox item, ServiceProperties serviceProps, string outputFile)
    {
        if (string.IsNullOrEmpty(item.ServiceProperties))
        {
            return false; // not handled by service
        }
        if (string.IsNullOrEmpty(_settings.Epic.ClientId))
        {
            _logger.LogWarning("Epic service response required setting: ClientId");
            return false;
        }
        try
        {
            // This assumes serviceProps was built by ParseJobFile. An empty endpoint array or a
            // missing key throws and is caught below, so the method returns false.
            var ep = serviceProps.Endpoints[0];
            _logger.LogInformation($"sending status for: {ep.Parameters["PrintJobID"]}");

            // Success maps to one status code and every other result to another. ErrorMessage
            // always carries the result name, even on success.
            var data = new EpicStatusResponse
            {
                PrintJobID = (string)ep.Parameters["PrintJobID"],
                Status = status.FaxResult == FaxResult.Success ? "1" : "19",
                ErrorMessage = status.FaxResult.ToString()
            };

            // Clearing first stops an Authorization header from an earlier call from lingering
            // when callback credentials are later absent.
            _client.DefaultRequestHeaders.Clear();
            if (_settings.Epic.HasCallbackCredentials)
            {
                // The stored password and ClientId are decrypted with the data protector at send
                // time, so settings hold them in protected form.
                var creds = $"{_settings.Epic.CallbackUser}:{_protector.TryUnprotect(_settings.Epic.CallbackPassword)}";
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(creds.GetBytes()!));
            }
            _client.DefaultRequestHeaders.Add("Epic-Client-ID", _protector.TryUnprotect(_settings.Epic.ClientId));
            // The body is posted with the endpoint's content type, here application/json, but the
            // stored Method value is only logged and is not used to pick the verb.
            var response = await _client.PostAsync(ep.Url, new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, ep.ContentType));
            _logger.LogInformation($"{ep.Method} to {ep.Url} / {response.StatusCode}");

            // the resulting message from the endpoint is not used, other than maybe logging
            return response.StatusCode == HttpStatusCode.OK;
        }
        catch (Exception ex)
        {
            _logger.LogError("Epic status: " + ex.Message);
        }
        return false;
    }

    /// <summary>
    /// Received faxes need no output for this service, so this always reports that nothing was
    /// written.
    /// </summary>
    public bool CreateReceiveFile(FaxReceive receive, string outputFile, bool dataFile = true)
    {
        // no information required at this time
        return false;
    }

    /// <summary>
    /// Returns null when Common, the fax number, or attachments are missing, or when an exception
    /// occurs before the model is built.
    /// </summary>
    private EpicDataModel? ParseFax(Stream stream)
    {
        EpicDataModel? epicPackage = null;
        try
        {
            XmlDocument printJob = new XmlDocument();
            printJob.Load(stream);
            var printJobNode = printJob.SelectSingleNode($"//Metadata/Common");
            if (printJobNode == null)
            {
                _logger.LogWarning("epic parse fax: Common node missing");
                return null;
            }
            // A missing child element makes the indexer return null, and the InnerText access then
            // throws into the catch. The same applies to JobID, StatusUpdateURL and the cover
            // fields below.
            var dialNumber = printJobNode["FaxNumber"]!.InnerText;
            if (string.IsNullOrEmpty(dialNumber))
            {
                _logger.LogWarning("Epic parse fax: missing fax number");
                return null;
            }

            // Each child node of Attachments becomes one attachment, whatever its element name.
            var attachments = printJob.SelectSingleNode($"//Metadata/Common/Attachments");
            if (attachments == null || attachments.ChildNodes.Count == 0)
            {
                _logger.LogWarning("Epic parse fax: missing attachment");
                return null;
            }

            // Once this model exists, a later failure in the cover-sheet section still returns it,
            // with attachments but without a complete cover page.
            epicPackage = new EpicDataModel
            {
                DialNumber = dialNumber, 
                JobId = printJobNode["JobID"]!.InnerText,
                StatusUpdateUrl = printJobNode["StatusUpdateURL"]!.InnerText,
                Attachments = new List<string>()
            };
            foreach (XmlNode xn in attachments)
            {
                epicPackage.Attachments.Add(xn.InnerText);
            }

            // cover page
            var cs = printJobNode["AddCoverSheet"]!.InnerText;
            // Accepts "true" in any case, or "1". Any other value, including empty, means no cover
            // page.
            if (string.Compare(cs, "true", ignoreCase: true) == 0 || cs == "1")
            {
                epicPackage.CoverPageModel = new CoverPageModel
                {
                    RecipientFaxNumber = dialNumber
                };

                var t = printJobNode["RecipientName"]!.InnerText;
                if (!string.IsNullOrEmpty(t))
                {
                    epicPackage.CoverPageModel.RecipientName = t;
                }
                t = printJobNode["SenderName"]!.InnerText;
                if (!string.IsNullOrEmpty(t))
                {
                    epicPackage.CoverPageModel.SenderName = t;
                }

                // Subject "Labs" with notes "See p2" gives "Labs\n\nSee p2". Notes alone give "See
                // p2". A subject alone gives "Labs\n\n".
                StringBuilder sb = new StringBuilder();
                epicPackage.CoverPageModel.Message = string.Empty;
                t = printJobNode["CoverSheetSubject"]!.InnerText;
                if (!string.IsNullOrEmpty(t))
                {
                    sb.Append(t + "\n\n");
                }
                t = printJobNode["CoverSheetNotes"]!.InnerText;
                if (!string.IsNullOrEmpty(t))
                {
                    sb.Append(t);
                }

                epicPackage.CoverPageModel.Message = sb.ToString();
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged here. Callers tell failure apart only by a null return.
            _logger.LogError("Epic parse fax: " + ex.Message);
        }
        return epicPackage;
    }
}
