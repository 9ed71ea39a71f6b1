using GartaRix.Client;
using GartaRix.Data;
using GartaRix.Imaging;
using GartaRix.Imaging.Pdf;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using GartaRix.Integration.Service.Models.DmlQueries;
using GartaRix.Integration.Service.Processors;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Route = GartaRix.Integration.Service.Models.Route;

namespace GartaRix.Integration.Service
{
    /// <summary>
    /// Inbound faxes: fetches the unread faxes from the fax service, stores each in the Inbox,
    /// routes it by the called number (Routes, then LDAP, else the Receive queue), delivers it to a
    /// folder, by email or to a printer, and marks it received. Runs at start, on Update (the
    /// scheduler's push receive events) and every 30 s, when the print spool is worked as well.
    /// </summary>
    public class ReceiverService : BackgroundService, IReceiverService
    {
        private readonly ILogger<ReceiverService> _logger;
        private readonly IAsyncRepository<Inbox> _inbox;
        private readonly IAsyncRepository<Route> _routes;
        private readonly IAsyncRepository<PrintJob> _printJobs;
        private readonly IImageToPdfConverter _imageToPdfConverter;
        private readonly IPdfToTiffConverter _pdfToTiffConverter;
        private readonly IDataProtector _protector;
        private readonly Settings _settings;
        private readonly Queue _receiveQueue;
        private readonly IList<IJobProcessor> _processors;
        private readonly WebhookClient _webhookClient;
        private readonly GartaRixClient _client;
        private readonly SemaphoreSlim _update;
        private const int ReceiverDelay = 30000;

        public ReceiverService(
            ILogger<ReceiverService> logger,
            IAsyncRepository<Inbox> inbox,
            IAsyncRepository<Route> routes,
            IAsyncRepository<PrintJob> printJobs,
            IAsyncRepository<ServiceAlert> alerts,
            IOptionsMonitor<Settings> settings,
            IImageToPdfConverter imageToPdfConverter,
            IPdfToTiffConverter pdfToTiffConverter,
            IDataProtectionProvider provider)
        {
            _logger = logger;
            _inbox = inbox;
            _routes = routes;
            _printJobs = printJobs;
            _imageToPdfConverter = imageToPdfConverter;
            _pdfToTiffConverter = pdfToTiffConverter;
            _settings = settings.CurrentValue;
            _protector = provider.CreateProtector(Constants.Purpose);
            // Startup registers the receiver only when a Receive queue is configured.
            _receiveQueue = _settings.Queues.First(x => x.Type == QueueType.Receive);
            _update = new SemaphoreSlim(0, 1);
            // Lean: the processors that write receive data files (xml, json, tpl).
            _processors = JobProcessor.Load(_settings, logger, _protector,
                new ServiceAlertNotifier(logger, alerts, _protector, _settings), null, true);
            _webhookClient = new WebhookClient(logger, _protector)
            {
                Timeout = _settings.NetworkTimeout
            };
            _client = new GartaRixClient(_protector.TryUnprotect(_settings.ApiKey))
            {
                ServiceAddress = _settings.ServiceUrl,
                Timeout = _settings.NetworkTimeout
            };
        }

        /// <summary>
        /// Signals the loop to fetch the unread faxes now.
        /// </summary>
        public void Update()
        {
            _update.Set();
        }

        protected override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("receiver service is starting");
            while (!cancellationToken.IsCancellationRequested)
            {
                await ReceiveAsync();
                await PrintSpoolAsync();
                try
                {
                    await _update.WaitAsync(ReceiverDelay, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private async Task ReceiveAsync()
        {
            try
            {
                int count = _client.GetUnreadFaxCount(0);
                if (count == 0)
                    return;

                _logger.LogInformation("faxes waiting download: " + count);
                // The list comes without images; each fax is fetched with its image.
                foreach (var item in _client.GetUnreadFaxList(count))
                {
                    var receive = _client.GetFax(item.JobId, null);
                    if (receive != null)
                        await ReceiveFaxAsync(receive);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("receiver: " + ex.Message);
            }
        }

        /// <summary>
        /// A fax is marked received only when every delivery succeeded; otherwise it stays unread
        /// and comes back on the next pass.
        /// </summary>
        private async Task ReceiveFaxAsync(FaxReceive receive)
        {
            _logger.LogInformation($"receive fax: {receive.JobId} from {receive.CallingNumber} to {receive.CalledNumber}");
            try
            {
                var inbox = new Inbox
                {
                    JobId = receive.JobId,
                    ReceivedOn = receive.ReceivedOn,
                    FaxResult = receive.FaxResult,
                    CalledNumber = receive.CalledNumber.Limit(32),
                    CallingNumber = receive.CallingNumber.Limit(32),
                    RemoteId = receive.RemoteId.Limit(32),
                    ConnectTime = receive.ConnectTime,
                    ConnectSpeed = receive.ConnectSpeed,
                    PagesReceived = receive.PagesReceived,
                    ServiceId = _settings.ServiceId,
                    TransactionType = receive.TransactionType,
                    DocumentParams = receive.DocumentParams?.SerializeObject().Limit(512)
                };
                try
                {
                    await _inbox.InsertAsync(inbox);
                }
                catch (Exception ex)
                {
                    // A fax stored on an earlier pass but not delivered is already in the Inbox.
                    _logger.LogWarning("inbox: " + ex.Message);
                }

                // A route is one delivery; without one, the Receive queue's notifications apply.
                var route = await FindRouteAsync(receive.CalledNumber);
                var notifications = route != null
                    ? new List<Notification> { new() { Type = route.Type, Path = route.Path, Format = route.Format, Form = route.Form } }
                    : _receiveQueue.Notifications;

                // Files and mails carry the fax in the queue's attachment format; print jobs are
                // made from the fax as received.
                var image = receive.FaxImage;
                receive.FaxImage = _receiveQueue.AttachmentFormat == AttachmentFormat.Pdf ? ToPdf(image) : ToTiff(image);

                bool delivered = true;
                string outputFile = null;
                foreach (var n in notifications)
                {
                    _logger.LogInformation($"receive {receive.JobId}: {n.Type} {n.Path}");
                    switch (n.Type)
                    {
                        case NotificationType.File:
                            outputFile = SaveFile(receive, string.IsNullOrEmpty(n.Path) ? _receiveQueue.Path : n.Path, n.Pattern);
                            delivered &= outputFile != null;
                            break;
                        case NotificationType.Email:
                            delivered &= await new MailDocument(_logger, _settings, _protector).MailAsync(receive, n);
                            break;
                        case NotificationType.Print:
                            delivered &= await PrintAsync(receive.JobId, image, n);
                            break;
                        case NotificationType.Exec:
                            outputFile ??= SaveFile(receive, _receiveQueue.Path, n.Pattern);
                            if (outputFile == null)
                            {
                                _logger.LogWarning("cannot invoke exec without receive file");
                                delivered = false;
                                break;
                            }
                            await new ProcessLauncher(_logger).StartAsync(n.Path, outputFile);
                            break;
                    }
                }

                foreach (var webhook in _receiveQueue.Webhooks ?? new List<Webhook>())
                {
                    await _webhookClient.PostAsync(webhook, inbox);
                }

                if (delivered)
                {
                    _client.SetFaxReceived(receive.JobId, null, false);
                    _logger.LogInformation($"fax {receive.JobId} received");
                }
                else
                    _logger.LogError($"fax {receive.JobId} not delivered, it stays unread");
            }
            catch (Exception ex)
            {
                _logger.LogError($"error receiving {receive.JobId}: {ex.Message}");
            }
        }

        /// <summary>
        /// Routes by the last RoutingDigits digits of the called number: "+1 (555) 010-0123" with 4
        /// digits looks up route "0123". A disabled route counts as none.
        /// </summary>
        private async Task<Route> FindRouteAsync(string calledNumber)
        {
            var digits = new string((calledNumber ?? string.Empty).Where(char.IsDigit).ToArray());
            if (_settings.RoutingDigits > 0)
                digits = digits.Right(_settings.RoutingDigits);

            var route = await _routes.QueryOneAsync(new RouteSelectQuery { Id = digits });
            if (route?.Enabled == true)
            {
                _logger.LogInformation("route found: " + route);
                return route;
            }

            if (_settings.Ldap?.Enabled == true)
                return await new LdapSearcher(_logger, _settings, _protector).SearchAsync(digits);

            return null;
        }

        /// <summary>
        /// Writes the fax into the folder, with the data file of the queue's DataFileFormat
        /// (named by the pattern, default "{id}.xml"; the fax beside it as .pdf or .tif). Returns
        /// the data file, or the fax file when there is none; null on failure.
        /// </summary>
        private string SaveFile(FaxReceive receive, string folder, string pattern)
        {
            try
            {
                Directory.CreateDirectory(folder);
                var processor = _processors.GetJobProcessorByType(_receiveQueue.DataFileFormat.ToString());
                string ext = processor?.Type.ToLower() ?? "xml";
                string fileName = string.IsNullOrEmpty(pattern) ? "{id}." + ext : pattern;
                fileName = fileName.Replace("{id}", receive.JobId.ToString())
                    .Replace("{date}", DateTime.Now.ToString("yyyy'-'MM'-'dd"));
                string outputFile = Tools.UniqueFile(Path.Combine(folder, fileName));

                if (processor != null)
                    return processor.CreateReceiveFile(receive, outputFile, true) ? outputFile : null;

                if (_receiveQueue.DataFileFormat != DataFileFormat.None)
                    _logger.LogWarning("no job processor for data file format " + _receiveQueue.DataFileFormat);
                outputFile = Path.ChangeExtension(outputFile, DocumentTools.IsTiff(receive.FaxImage) ? ".tif" : ".pdf");
                File.WriteAllBytes(outputFile, receive.FaxImage);
                return outputFile;
            }
            catch (Exception ex)
            {
                _logger.LogError("receive file error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Prints the fax on the LPD printer the notification names ("host" or "host:port"), in
        /// its format. With the print spooler enabled the job is spooled and printed by
        /// PrintSpoolAsync, with retries; otherwise it is sent once, now.
        /// </summary>
        private async Task<bool> PrintAsync(Guid jobId, byte[] image, Notification n)
        {
            try
            {
                var data = await ToPrintFormatAsync(image, n.Format, n.Form);
                string fileName = jobId + PrintExtension(n.Format);
                var spooler = _settings.PrintSpooler;
                if (spooler?.Enabled != true)
                    return await SendToPrinterAsync(n.Path, data, fileName) == LinePrinterResult.Ok;

                Directory.CreateDirectory(spooler.Path);
                await File.WriteAllBytesAsync(Path.Combine(spooler.Path, fileName), data);
                await _printJobs.InsertAsync(new PrintJob
                {
                    JobId = jobId,
                    Printer = n.Path,
                    Format = n.Format,
                    ServiceId = _settings.ServiceId
                });
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("print error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends the spooled jobs that are due. A failed job is held for PrintRetryDelay; after
        /// PrintRetryCount attempts it is dropped and the spooler's email address is told.
        /// </summary>
        private async Task PrintSpoolAsync()
        {
            var spooler = _settings.PrintSpooler;
            if (spooler?.Enabled != true)
                return;

            try
            {
                foreach (var job in await _printJobs.QueryAsync(new PrintJobPendingQuery { ServiceId = _settings.ServiceId }))
                {
                    string file = Path.Combine(spooler.Path, job.JobId + PrintExtension(job.Format));
                    var result = File.Exists(file)
                        ? await SendToPrinterAsync(job.Printer, await File.ReadAllBytesAsync(file), file)
                        : LinePrinterResult.FileError;
                    job.PrintCount++;
                    if (result == LinePrinterResult.Ok || result == LinePrinterResult.FileError || job.PrintCount >= spooler.PrintRetryCount)
                    {
                        if (result != LinePrinterResult.Ok)
                        {
                            string message = $"print job {job.JobId} to {job.Printer} failed: {result}";
                            _logger.LogError(message);
                            if (!string.IsNullOrEmpty(spooler.EmailAddress))
                                await new MailDocument(_logger, _settings, _protector).MailToAsync(spooler.EmailAddress, "Print job failed", message);
                        }
                        await _printJobs.DeleteAsync(job.JobId);
                        File.Delete(file);
                    }
                    else
                    {
                        job.HoldUntil = DateTime.UtcNow.Add(spooler.PrintRetryDelay);
                        await _printJobs.UpdateAsync(job);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("print spool: " + ex.Message);
            }
        }

        private async Task<LinePrinterResult> SendToPrinterAsync(string printer, byte[] data, string fileName)
        {
            using var lpr = new LinePrinter(printer, _logger);
            if (!await lpr.ConnectAsync())
                return LinePrinterResult.ConnectError;
            var result = await lpr.SendAsync(data, fileName);
            _logger.LogInformation($"print {Path.GetFileName(fileName)} to {printer}: {result}");
            return result;
        }

        private byte[] ToPdf(byte[] image)
        {
            return DocumentTools.IsPdf(image) ? image : _imageToPdfConverter.ConvertToPdf(image);
        }

        private byte[] ToTiff(byte[] image)
        {
            return DocumentTools.IsTiff(image) ? image : _pdfToTiffConverter.ConvertToTiff(image);
        }

        /// <summary>
        /// PDF and TIFF as they are; PCL, PostScript and XPS rendered from the PDF by Ghostscript
        /// ("gs" on the path), on the page size of the form when it names one.
        /// </summary>
        private async Task<byte[]> ToPrintFormatAsync(byte[] image, PrintFormat format, PrintForm form)
        {
            switch (format)
            {
                case PrintFormat.Pdf:
                    return ToPdf(image);
                case PrintFormat.Tiff:
                    return ToTiff(image);
            }

            string device = format switch
            {
                PrintFormat.Pcl => "ljet4",
                PrintFormat.Ps => "ps2write",
                _ => "xpswrite"
            };
            string paper = form == PrintForm.Auto ? string.Empty : $" -sPAPERSIZE={form.ToString().ToLower()} -dFIXEDMEDIA -dPDFFitPage";
            string input = Path.GetTempFileName();
            string output = Path.GetTempFileName();
            try
            {
                await File.WriteAllBytesAsync(input, ToPdf(image));
                await new ProcessLauncher(_logger).StartAsync(
                    $"gs -q -dSAFER -dBATCH -dNOPAUSE -sDEVICE={device}{paper} \"-sOutputFile={output}\" %1", input);
                var data = await File.ReadAllBytesAsync(output);
                if (data.Length == 0)
                    throw new InvalidOperationException("no " + format + " output from gs");
                return data;
            }
            finally
            {
                File.Delete(input);
                File.Delete(output);
            }
        }

        private static string PrintExtension(PrintFormat format)
        {
            return format == PrintFormat.Tiff ? ".tif" : "." + format.ToString().ToLower();
        }
    }
}
