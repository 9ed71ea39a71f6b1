/*
 * Recognizes JSON fax job files by their "faxjob", "recipients" and "attachments" keys, converts
 * them into a JobInfo, and writes status and received-fax output as JSON. IsValidJobFile is a
 * cheap text test that runs before ParseJobFile. ParseJobFile deserializes the stream and copies
 * the FaxJob section into a new JobInfo. If the job carries an email address, it also adds a Mail
 * service entry. CreateStatusFile serializes a FaxStatus to the output path. CreateReceiveFile
 * writes the fax image next to the output file and can also write a JSON record that points at it.
 * Errors are logged and come back as false or as a partly filled job, never as exceptions.
 */
using GartaRix.Client;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;

namespace GartaRix.Integration.Service.Processors;

/// <summary>
/// File Processor for Json fax files
/// </summary>
public class JsonJobProcessor : IJobProcessor
{
    private readonly ILogger _logger;
    private readonly Settings _settings;

    public string Name => "gartaRix JSON";
    public string Type => "Json";
    public bool ServiceOnly => false;
    public bool EmailNotify => true;
    public string[] FileExtensions => [ "json" ];

    public JsonJobProcessor(ILogger logger, Settings settings)
	{
		_logger = logger;
        _settings = settings;
    }

    public bool IsValidJobFile(string text)
    {
        try
        {
            // Each key must appear in quotes and be followed directly by a colon, so "faxjob" :
            // with a space before the colon does not match. Case is ignored using the current
            // culture.
            if (text.Contains("\"faxjob\":", StringComparison.CurrentCultureIgnoreCase) 
                && text.Contains("\"recipients\":", StringComparison.CurrentCultureIgnoreCase) 
                && text.Contains("\"attachments\":", StringComparison.CurrentCultureIgnoreCase))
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
            // If the FaxJob section is missing, the null dereference that follows is caught below,
            // and the job comes back empty.
            var json = stream.DeserializeFromStream<JsonJobInfo>(true);
            foreach(var rec in json.FaxJob!.Recipients)
                job.Recipients.Add(rec);
            foreach(var att in json.FaxJob.Attachments)
                job.Attachments.Add(att);
            job.LocalId = json.FaxJob.LocalId;
            job.CallerId = json.FaxJob.CallerId;
            job.Tag = json.FaxJob.Tag;
            job.TZ = json.FaxJob.TZ;
            // CoverPage holds a cover page file name, while CoverPageModel holds the cover page
            // data.
            job.CoverPage = json.FaxJob.CoverPageFile;
            job.CoverPageModel = json.FaxJob.CoverPage;

            // apply default cover page
            if (job.CoverPageModel != null && string.IsNullOrEmpty(job.CoverPage))
                job.CoverPage = _settings.DefaultCoverPage;

            // An email address makes a Mail service entry whose "email" parameter is that address.
            // A null or empty address leaves ServiceProperties unset.
            if (!string.IsNullOrEmpty(json.FaxJob.Email))
            {
                job.ServiceProperties = new ServiceProperties
                {
                    Service = "Mail",
                    Parameters = new Dictionary<string, object>()
                    {
                        { "email", json.FaxJob.Email }
                    }
                };
            }
        }
        catch(Exception ex)
        {
            // The job is still returned, holding whatever was copied before the failure, for
            // example recipients but no attachments.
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
        try
        {
            // The image extension comes from the image content, not from outputFile. For example,
            // outputFile "in\123.json" with TIFF bytes gives "in\123.tif", and any other content
            // gives "in\123.pdf". FileName in the record points at this path.
            var faxFile = Path.ChangeExtension(outputFile, Imaging.DocumentTools.IsTiff(receive.FaxImage) ? ".tif" : ".pdf");
            var json = new FaxReceiveFile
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
                AnalyzeFormResult = receive.AnalyzeFormResult
            };
            // The image is written before the JSON record, so the record never names a file that
            // has not been written yet. When dataFile is false, only the image is written.
            File.WriteAllBytes(faxFile, receive.FaxImage);
            if (dataFile)
                File.WriteAllText(outputFile, json.SerializeObject());
        }
        catch(Exception ex)
        {
            _logger?.LogError("receive file error: " + ex.Message);
            return false;
        }
        return true;
    }
}
