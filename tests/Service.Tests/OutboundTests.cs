/*
 * Integration tests for outbound faxing. One class checks the Outbound settings page and the IPP
 * printer against a plain ServiceHost. The other runs jobs end to end through a shared Run
 * fixture. Run starts a FaxServiceHost and a local HttpListener that collects webhook posts. It
 * then builds a ServiceHost whose settings point at both. The tests submit a PDF over IPP with the
 * helpers from ServicePagesTests, poll the service's SQLite database for the job's SentItems row,
 * and look up the matching webhook body by dial number.
 */
using Xunit;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using FaxService;
using GartaRix.Client;
using Microsoft.Data.Sqlite;
using static Service.Tests.ServicePagesTests;

namespace Service.Tests;

/// <summary>
/// The Outbound settings page and the IPP printer's refusal of a document it can't count
/// on a fresh install.
/// </summary>
public class OutboundPagesTests : IClassFixture<ServiceHost>
{
    /// <summary>
    /// One ServiceHost is shared by every test in this class through IClassFixture, so its settings
    /// file persists from test to test.
    /// </summary>
    private readonly ServiceHost _host;

    public OutboundPagesTests(ServiceHost host)
    {
        _host = host;
    }

    [Fact]
    public async Task Outbound_SavesNotification_OnFreshInstall()
    {
        using var client = _host.CreateClient();
        await ServiceHost.SignInAsync(client, "admin", "password");
        // The first notification's form fields already render on a fresh install, before any
        // notification has been saved.
        Assert.Contains("name=\"Queue.Notifications[0].Path\"", await client.GetStringAsync("/Settings/Outbound"));

        // The Path value carries leading and trailing spaces, so the assertion on the settings
        // file shows that the saved path is trimmed.
        var saved = await ServiceHost.PostFormAsync(client, "/Settings/Outbound", "/Settings/Outbound",
            ("Queue.Path", "queues/send"), ("DialAttempts", "2"), ("RedialDelay", "00:01:00"), ("ConcurrentCalls", "false"),
            ("Queue.Notifications[0].Type", "File"), ("Queue.Notifications[0].Condition", "Always"),
            ("Queue.Notifications[0].Path", " queues/status "), ("Queue.Notifications[0].Pattern", ""),
            ("Queue.Notifications[0].Format", "Pdf"));
        Assert.Equal(HttpStatusCode.OK, saved.StatusCode);

        // Reads the persisted JSON directly, not the page, so this checks what was actually
        // written under the "Settings" root.
        var settings = JsonNode.Parse(File.ReadAllText(_host.SettingsFile))!["Settings"]!;
        var send = settings["Queues"]!.AsArray().First(q => (string)q!["Type"]! == "Send")!;
        // " queues/status " is stored as "queues/status", inside the Send queue's first
        // notification.
        Assert.Equal("queues/status", (string)send["Notifications"]![0]!["Path"]!);
        Assert.Equal(2, (int)settings["DialAttempts"]!);
    }

    [Fact]
    public async Task IppPrintJob_RefusesTextDocument()
    {
        using var client = _host.CreateClient();

        // A UTF-8 text body is sent where the other tests send OnePagePdf; the request still gets
        // HTTP 200, and the refusal shows only in the IPP status.
        var refused = await IppAsync(client, 0x0002, 1, ("phone", "tel:5551234"), Encoding.UTF8.GetBytes("Dear all,\nplain text.\n"));
        Assert.Equal(0x040A, Status(refused)); // client-error-document-format-not-supported
    }
}

/// <summary>
/// The outbound scheduler: IPP jobs sent through the fax-service stand-in, which answers
/// one number as busy.
/// </summary>
public class OutboundSchedulerTests : IClassFixture<OutboundSchedulerTests.Run>
{
    /// <summary>
    /// Listed in BusyNumbers for the fax service, so every dial to it answers busy.
    /// </summary>
    private const string BusyNumber = "5550100";

    private readonly Run _run;

    public OutboundSchedulerTests(Run run)
    {
        _run = run;
    }

    [Fact]
    public async Task IppJob_IsSent_ThenSentItemAndWebhook()
    {
        using var client = _run.Service.CreateClient();
        // The IPP response carries the new job's id, which is also the Id used for its Outbox and
        // SentItems rows.
        var jobId = Integer(await IppAsync(client, 0x0002, 1, ("phone", "tel:5550199"), OnePagePdf), "job-id");

        // (Success, 1) means the job was delivered on the first of the allowed dial attempts.
        Assert.Equal((FaxResult.Success, 1), await _run.SentItemAsync(jobId, TimeSpan.FromSeconds(20)));
        // Webhook bodies are matched by DialNumber, because both tests share one listener queue.
        var posted = await _run.WebhookAsync("5550199");
        Assert.Equal((int)FaxResult.Success, (int)posted["FaxResult"]!);
        Assert.Equal(1, (int)posted["PagesDelivered"]!);
    }

    [Fact]
    public async Task BusyNumber_IsRedialled_ThenSentItemBusy()
    {
        using var client = _run.Service.CreateClient();
        var jobId = Integer(await IppAsync(client, 0x0002, 1, ("phone", "tel:" + BusyNumber), OnePagePdf), "job-id");

        // DialAttempts 2: the redial comes with the scheduler's next pass (30 s)
        Assert.Equal((FaxResult.LineBusy, 2), await _run.SentItemAsync(jobId, TimeSpan.FromSeconds(60)));
        // The webhook reports the final busy result, not a success.
        Assert.Equal((int)FaxResult.LineBusy, (int)(await _run.WebhookAsync(BusyNumber))["FaxResult"]!);
    }

    /// <summary>
    /// The fax-service stand-in and a webhook listener on 127.0.0.1, and the service pointed at
    /// both (Send queue webhook, DialAttempts 2, RedialDelay 1 s), trusting the stand-in's
    /// certificate.
    /// </summary>
    public sealed class Run : IAsyncLifetime
    {
        /// <summary>
        /// A unique temp folder per fixture instance, used as the fax service's work folder and
        /// removed in DisposeAsync.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "outbound-" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener _webhook = new();
        /// <summary>
        /// Filled by ListenAsync on the listener's thread and read by WebhookAsync's polling, hence
        /// a concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<JsonNode> _posted = new();
        /// <summary>
        /// Assigned in InitializeAsync; DisposeAsync uses it without a null check.
        /// </summary>
        private FaxServiceHost _faxService = null!;

        public ServiceHost Service { get; private set; } = null!;

        public async Task InitializeAsync()
        {
            // CompleteAfter makes each fax finish half a second after submission, and BusyNumbers
            // makes the fax service answer BusyNumber as busy.
            _faxService = new FaxServiceHost(new FaxServiceOptions
            {
                WorkFolder = _folder,
                Port = 0,
                PushPort = 0,
                CompleteAfter = TimeSpan.FromMilliseconds(500),
                BusyNumbers = [BusyNumber]
            });
            // The Port read for ServiceUrl below is taken only after this start, not from the
            // options' 0.
            await _faxService.StartAsync();
            // The listener gets a fresh local port from ServiceHost.FreePort, and its prefix ends
            // in "/" as HttpListener requires.
            var webhook = $"http://127.0.0.1:{ServiceHost.FreePort()}/fax/";
            _webhook.Prefixes.Add(webhook);
            _webhook.Start();
            // Runs in the background for the fixture's lifetime; it ends when DisposeAsync closes
            // the listener.
            _ = ListenAsync();

            // The callback edits the seeded settings JSON before the service starts. SSL_CERT_FILE
            // hands the service the fax service's certificate so the https ServiceUrl can be
            // reached.
            Service = new ServiceHost(settings =>
            {
                var s = settings["Settings"]!;
                s["ServiceUrl"] = $"https://127.0.0.1:{_faxService.Port}/rest/3.0/api";
                s["DialAttempts"] = 2;
                s["RedialDelay"] = "00:00:01";
                // Replaces the Send queue's webhook list with this listener as its only entry.
                s["Queues"]!.AsArray().First(q => (string)q!["Type"]! == "Send")!["Webhooks"] = new JsonArray(new JsonObject { ["Url"] = webhook });
            }, new Dictionary<string, string> { ["SSL_CERT_FILE"] = _faxService.CertificateFile });
        }

        /// <summary>
        /// Waits for the job's SentItem, with its Outbox row gone.
        /// </summary>
        public async Task<(FaxResult, int)> SentItemAsync(int jobId, TimeSpan timeout)
        {
            // Opens the service's own database file in its folder, read alongside the running
            // service.
            using var db = new SqliteConnection($"Data Source={Path.Combine(Service.Folder, "eris.db")}");
            db.Open();
            using var sent = db.CreateCommand();
            // The NOT EXISTS clause makes a SentItems row count only once the job has also left
            // the Outbox.
            sent.CommandText = "SELECT FaxResult, DialAttempts FROM SentItems WHERE Id = $id AND NOT EXISTS (SELECT 1 FROM Outbox WHERE Id = $id)";
            sent.Parameters.AddWithValue("$id", jobId);
            // The loop's step awaits a 250 ms delay, so a 20 s timeout gives about 80 polls; the
            // reader is disposed before the command runs again.
            for (var until = DateTime.UtcNow + timeout; DateTime.UtcNow < until; await Task.Delay(250))
            {
                using var reader = sent.ExecuteReader();
                if (reader.Read())
                    return ((FaxResult)reader.GetInt32(0), reader.GetInt32(1));
            }
            // Includes the service log so a timed-out run shows what the scheduler did.
            throw new TimeoutException($"no sent item for job {jobId}:\n{Service.Log}");
        }

        /// <summary>
        /// Waits for the status posted to the webhook for a dial number.
        /// </summary>
        public async Task<JsonNode> WebhookAsync(string dialNumber)
        {
            // 40 tries with a 250 ms delay between them allow about 10 seconds.
            for (var i = 0; i < 40; i++, await Task.Delay(250))
            {
                // Enumerating the ConcurrentQueue takes a snapshot, so posts that arrive during
                // the search are picked up on a later try.
                var posted = _posted.FirstOrDefault(p => (string?)p["DialNumber"] == dialNumber);
                if (posted != null)
                    return posted;
            }
            throw new TimeoutException($"no webhook for {dialNumber}:\n{Service.Log}");
        }

        /// <summary>
        /// Reads each request body as JSON into _posted and then closes the response. It loops
        /// until Close makes GetContextAsync throw.
        /// </summary>
        private async Task ListenAsync()
        {
            try
            {
                while (true)
                {
                    // The exception filter swallows only errors raised after the listener has
                    // stopped.
                    var context = await _webhook.GetContextAsync();
                    using (var reader = new StreamReader(context.Request.InputStream))
                        _posted.Enqueue(JsonNode.Parse(await reader.ReadToEndAsync())!);
                    context.Response.Close();
                }
            }
            catch (Exception) when (!_webhook.IsListening)
            {
            }
        }

        /// <summary>
        /// The service is disposed first, then the listener (ending ListenAsync), then the fax
        /// service, and only then is the work folder deleted.
        /// </summary>
        public async Task DisposeAsync()
        {
            // Uses a null-conditional call, since Service stays null if InitializeAsync failed
            // before assigning it.
            Service?.Dispose();
            _webhook.Close();
            await _faxService.DisposeAsync();
            // An IOException from a file still in use only leaves the temp folder behind.
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
