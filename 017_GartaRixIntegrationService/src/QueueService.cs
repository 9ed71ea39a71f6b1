using GartaRix.Data;
using GartaRix.Imaging;
using GartaRix.Imaging.Pdf;
using GartaRix.IO;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using GartaRix.Integration.Service.Processors;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace GartaRix.Integration.Service;

/// <summary>
/// Job intake: watches every Send queue folder and turns each job file dropped there (by hand, or
/// by the SMTP, LPD and SFTP services) into one fax document and one Outbox row per recipient.
/// A job file is deleted once queued; one that no processor accepts, or that fails, is renamed to
/// .bad.
/// </summary>
public class QueueService : BackgroundService
{
    /// <summary>
    /// Files created in a queue wake the scan at once; renamed or moved files are found by this
    /// poll.
    /// </summary>
    const int QueuePollDelay = 60000;

    /// <summary>
    /// Pause after waking, so a file just created is less likely to be read while still being
    /// written.
    /// </summary>
    const int QueueSettleDelay = 1000;

    private readonly ILogger<QueueService> _logger;
    private readonly Settings _settings;
    private readonly IAsyncRepository<Outbox> _outbox;
    private readonly SchedulerService _scheduler;
    private readonly IImageToPdfConverter _imageToPdfConverter;
    private readonly ITextToPdfConverter _textToPdfConverter;
    private readonly IPdfCoverPageCreator _coverPageCreator;
    private readonly IPdfMerger _pdfMerger;
    private readonly IPdfPageCountProvider _pageCountProvider;
    private readonly SemaphoreSlim _changed = new(0, 1);

    public QueueService(ILogger<QueueService> logger,
        IOptionsMonitor<Settings> settings,
        IAsyncRepository<Outbox> outbox,
        SchedulerService scheduler,
        IImageToPdfConverter imageToPdfConverter,
        ITextToPdfConverter textToPdfConverter,
        IPdfCoverPageCreator coverPageCreator,
        IPdfMerger pdfMerger,
        IPdfPageCountProvider pageCountProvider)
    {
        _logger = logger;
        _settings = settings.CurrentValue;
        _outbox = outbox;
        _scheduler = scheduler;
        _imageToPdfConverter = imageToPdfConverter;
        _textToPdfConverter = textToPdfConverter;
        _coverPageCreator = coverPageCreator;
        _pdfMerger = pdfMerger;
        _pageCountProvider = pageCountProvider;
    }

    protected override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        cancellationToken.Register(() => _logger.LogInformation("queue service is stopping"));

        var watchers = new List<FileSystemQueue>();
        foreach (var queue in _settings.Queues.Where(q => q.Type == QueueType.Send))
        {
            if (!Directory.Exists(queue.Path))
            {
                _logger.LogWarning("directory does not exist: " + queue.Path);
                continue;
            }
            var watcher = new FileSystemQueue
            {
                Queue = queue,
                Path = queue.Path,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.CreationTime
            };
            watcher.Created += (sender, e) => _changed.Set();
            watcher.EnableRaisingEvents = true;
            watchers.Add(watcher);
            _logger.LogInformation("monitoring queue: " + queue.Path);
        }

        try
        {
            // The first pass takes the files already waiting when the service starts.
            while (!cancellationToken.IsCancellationRequested)
            {
                foreach (var watcher in watchers)
                {
                    try
                    {
                        await ProcessQueueAsync(watcher.Queue);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("queue monitor: " + ex.Message);
                    }
                }

                await _changed.WaitAsync(QueuePollDelay, cancellationToken);
                await Task.Delay(QueueSettleDelay, cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            foreach (var watcher in watchers)
                watcher.Dispose();
        }
    }

    /// <summary>
    /// Job files go first, in the order of their processors, so a job file whose attachments lie
    /// beside it in the queue takes them along before they are looked at on their own. Files left
    /// that no processor accepts are set aside.
    /// </summary>
    private async Task ProcessQueueAsync(Queue queue)
    {
        var processors = _scheduler.Processors;
        var jobFiles = new List<(string JobFile, IJobProcessor Processor)>();
        foreach (var jobFile in Directory.GetFiles(queue.Path))
        {
            // files set aside earlier stay where they are
            if (jobFile.EndsWith(".bad", StringComparison.OrdinalIgnoreCase))
                continue;

            await new ProcessLauncher(_logger).StartAsync(queue.PreExec, jobFile);

            jobFiles.Add((jobFile, GetJobProcessor(jobFile, processors)));
        }

        foreach (var (jobFile, processor) in jobFiles.OrderBy(j => j.Processor == null ? processors.Count : processors.IndexOf(j.Processor)))
        {
            if (!File.Exists(jobFile))
                continue;

            _logger.LogInformation("processing job file: " + jobFile);
            if (processor == null)
            {
                _logger.LogError("file format unrecognized: " + jobFile);
                SetAside(jobFile);
            }
            else if (await ProcessJobFileAsync(jobFile, processor))
            {
                File.Delete(jobFile);
            }
            else
            {
                SetAside(jobFile);
            }
        }
    }

    /// <summary>
    /// The first processor whose IsValidJobFile accepts the file's text; null when none does or the
    /// file cannot be read.
    /// </summary>
    private IJobProcessor GetJobProcessor(string jobFile, IList<IJobProcessor> processors)
    {
        try
        {
            var text = File.ReadAllText(jobFile);
            return processors.FirstOrDefault(p => p.IsValidJobFile(text));
        }
        catch (Exception ex)
        {
            _logger.LogError("job processor: " + ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Parses the job file, makes its fax document and writes one Outbox row per recipient, in the
    /// form IppHandler writes one. False when the job file is to be set aside.
    /// </summary>
    private async Task<bool> ProcessJobFileAsync(string jobFile, IJobProcessor processor)
    {
        try
        {
            _logger.LogInformation("using job processor: " + processor.Name);
            JobInfo job;
            using (var stream = File.OpenRead(jobFile))
            {
                job = processor.ParseJobFile(stream, jobFile);
            }

            if (job == null)
            {
                _logger.LogError("parse job file failed");
                return false;
            }
            if (job.Recipients.Count == 0)
            {
                _logger.LogError("no recipients found");
                return false;
            }
            if (job.Attachments.Count == 0)
            {
                _logger.LogError("no attachments found");
                return false;
            }

            var document = CreateDocument(job);
            string fileName = ContentPath.GetTempFileName("pdf");
            await File.WriteAllBytesAsync(fileName, document);
            int pageCount = _pageCountProvider.GetPageCount(document);

            string serviceProperties = null;
            if (job.ServiceProperties != null)
            {
                serviceProperties = JsonConvert.SerializeObject(job.ServiceProperties,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            }

            foreach (var recipient in job.Recipients)
            {
                _logger.LogInformation($"adding recipient {recipient.DialNumber} to scheduler, pages: {pageCount}");
                await _outbox.InsertAsync(new Outbox
                {
                    ScheduledOn = DateTime.UtcNow,
                    HoldUntil = job.HoldUntil,
                    FileName = fileName,
                    JobFile = jobFile,
                    DeleteWhenDone = true,
                    DialNumber = recipient.DialNumber,
                    CallerId = job.CallerId,
                    LocalId = job.LocalId,
                    Tag = job.Tag,
                    TZ = job.TZ,
                    TotalPages = pageCount,
                    InUse = false,
                    ServiceId = _settings.ServiceId,
                    ServiceProperties = serviceProperties,
                    Processor = processor.Type
                });
            }
            _scheduler.Update();

            // purge attachments
            foreach (var attachment in job.Attachments.Where(a => a.DeleteWhenDone))
            {
                try
                {
                    File.Delete(attachment.FileName);
                }
                catch
                {
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError("error processing job file: " + ex.Message);
        }
        return false;
    }

    /// <summary>
    /// The attachments as one PDF, after the filled cover page when the job has one.
    /// </summary>
    private byte[] CreateDocument(JobInfo job)
    {
        var documents = new List<byte[]>();
        foreach (var attachment in job.Attachments)
        {
            _logger.LogInformation("adding attachment: " + attachment.FileName);
            documents.Add(ConvertToPdf(attachment.FileName));
        }

        if (job.HasCoverPage)
        {
            _logger.LogInformation("adding cover page: " + job.CoverPage);
            var coverPage = File.ReadAllBytes(job.CoverPage);
            if (job.CoverPageModel.TotalPages == 0)
                job.CoverPageModel.TotalPages = _pageCountProvider.GetPageCount(coverPage) + documents.Sum(d => _pageCountProvider.GetPageCount(d));
            documents.Insert(0, _coverPageCreator.Create(coverPage, job.CoverPageModel).ToArray());
        }

        return documents.Count == 1 ? documents[0] : _pdfMerger.Merge(documents);
    }

    /// <summary>
    /// A PDF as it is; an image or TIFF, or a text file, converted.
    /// </summary>
    private byte[] ConvertToPdf(string fileName)
    {
        var data = File.ReadAllBytes(fileName);
        if (FileTypeDetector.IsPdf(data))
            return data;
        if (FileTypeDetector.IsTiff(data) || FileTypeDetector.IsJpeg(data) || FileTypeDetector.IsPng(data)
            || FileTypeDetector.IsBmp(data) || FileTypeDetector.IsGif(data))
            return _imageToPdfConverter.ConvertToPdf(data);
        if (Path.GetExtension(fileName).Equals(".txt", StringComparison.OrdinalIgnoreCase))
            return _textToPdfConverter.ConvertToPdf(File.ReadAllText(fileName));
        throw new UnsupportedFileTypeException("The file type of " + fileName + " is unsupported");
    }

    /// <summary>
    /// Renames the file to .bad beside it (a free name when that one is taken).
    /// </summary>
    private void SetAside(string jobFile)
    {
        try
        {
            string errorFile = Tools.UniqueFile(Path.ChangeExtension(jobFile, ".bad"));
            File.Move(jobFile, errorFile);
            _logger.LogError("job file renamed to: " + errorFile);
        }
        catch (Exception ex)
        {
            _logger.LogError("error renaming job file: " + ex.Message);
        }
    }
}
