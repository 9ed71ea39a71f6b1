using Xunit;
using System.Buffers;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using FaxService;
using GartaRix.Client;
using Microsoft.Data.Sqlite;
using MimeKit;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace Service.Tests;

/// <summary>
/// Inbound faxes through the running service: the fax-service stand-in on 127.0.0.1 (the
/// service trusts its certificate), a local SMTP sink and LPD printers; routes made on the Routes
/// page; faxes dropped into the stand-in's inbox, in a subfolder named after the called number.
/// </summary>
public class ReceiverTests : IClassFixture<ReceiverTests.Run>
{
    private readonly Run _run;

    public ReceiverTests(Run run)
    {
        _run = run;
    }

    [Fact]
    public async Task ReceivedFaxes_StoredRoutedDeliveredAndMarkedReceived()
    {
        using var printer = new LpdListener(_run.PrinterPort);
        _run.Drop("+1 (555) 010-1001");
        _run.Drop("+15550101002");
        _run.Drop("+15550101003");
        _run.Drop("+15550101006");
        _run.Drop(null);

        // folder route: the fax as PDF (the queue's attachment format) with its XML data file
        var folderFax = await _run.WaitForInboxAsync("+1 (555) 010-1001");
        var dataFile = Path.Combine(_run.RoutedFolder, folderFax + ".xml");
        await Run.WaitUntil(() => File.Exists(dataFile));
        Assert.Contains("<CalledNumber>+1 (555) 010-1001</CalledNumber>", await File.ReadAllTextAsync(dataFile));
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(await File.ReadAllBytesAsync(Path.ChangeExtension(dataFile, ".pdf")), 0, 4));

        // email route: a mail with the PDF attached
        var mailFax = await _run.WaitForInboxAsync("+15550101002");
        await Run.WaitUntil(() => !_run.Mails.IsEmpty);
        var mail = Assert.Single(_run.Mails);
        Assert.Equal("desk@example.test", mail.To.Mailboxes.Single().Address);
        Assert.Equal("New fax from 5550199 / 5550199", mail.Subject);
        var attachment = Assert.Single(mail.Attachments.OfType<MimePart>());
        Assert.Equal(mailFax + ".pdf", attachment.FileName);
        Assert.Equal("application/pdf", attachment.ContentType.MimeType);

        // printer route: an LPD job with the PDF
        var printFax = await _run.WaitForInboxAsync("+15550101003");
        await Run.WaitUntil(() => !printer.Jobs.IsEmpty);
        var job = Assert.Single(printer.Jobs);
        Assert.Contains($"N{printFax}.pdf\n", job.Control);
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(job.Data, 0, 4));

        // exec route: the fax written to the Receive queue's folder, the program run on its data file
        var execFax = await _run.WaitForInboxAsync("+15550101006");
        await Run.WaitUntil(() => File.Exists(Path.Combine(_run.ExecFolder, execFax + ".xml")));
        Assert.True(File.Exists(Path.Combine(_run.Service.Folder, "queues", "receive", execFax + ".pdf")));

        // no route for the account's own number: the Receive queue's folder
        var queueFax = await _run.WaitForInboxAsync("+15550100100");
        var queueFile = Path.Combine(_run.Service.Folder, "queues", "receive", queueFax + ".xml");
        await Run.WaitUntil(() => File.Exists(queueFile) && File.Exists(Path.ChangeExtension(queueFile, ".pdf")));

        // each fax was marked received on the fax service
        await Run.WaitUntil(() => _run.UnreadFaxes().Count == 0);
    }

    [Fact]
    public async Task DisabledRouteFallsBackToQueue_UndeliveredFaxStaysUnreadUntilDelivered()
    {
        _run.Drop("5551004");
        var disabledFax = await _run.WaitForInboxAsync("5551004");
        var queueFile = Path.Combine(_run.Service.Folder, "queues", "receive", disabledFax + ".xml");
        await Run.WaitUntil(() => File.Exists(queueFile));
        Assert.False(Directory.Exists(_run.DisabledFolder));

        // the printer of route 1005 is down: stored, not delivered, still unread
        _run.Drop("5551005");
        var printFax = await _run.WaitForInboxAsync("5551005");
        await Run.WaitUntil(() => _run.Service.Log.Contains($"fax {printFax} not delivered"));
        Assert.Contains(printFax, _run.UnreadFaxes());

        // a printer that closes the connection instead of acknowledging the data file has not
        // printed it: still not delivered, still unread
        using (var dropping = new LpdListener(_run.DownPrinterPort, ackData: false))
        {
            _run.Drop(null);
            await Run.WaitUntil(() => !dropping.Jobs.IsEmpty);
        }
        await Run.WaitUntil(() => _run.Service.Log.Contains($"fax {printFax} received")
            || _run.Service.Log.Split($"fax {printFax} not delivered").Length > 2);
        Assert.Contains(printFax, _run.UnreadFaxes());

        // the printer is back; the next fax's push starts a pass that delivers both
        using var printer = new LpdListener(_run.DownPrinterPort);
        _run.Drop(null);
        await Run.WaitUntil(() => !printer.Jobs.IsEmpty);
        Assert.Contains($"N{printFax}.pdf\n", printer.Jobs.Single().Control);
        await Run.WaitUntil(() => !_run.UnreadFaxes().Contains(printFax));
    }

    /// <summary>
    /// The stand-in, the SMTP sink and the service with its routes: 1001 to a folder, 1002 by
    /// email, 1003 and 1005 to LPD printers (1005's is down until a test starts it), 1004 disabled,
    /// 1006 a program that copies the file it is given.
    /// </summary>
    public sealed class Run : IAsyncLifetime
    {
        private const string ApiKey = "receiver-test-key";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "receiver-tests-" + Guid.NewGuid().ToString("N"));
        private readonly CancellationTokenSource _stop = new();
        private FaxServiceHost _faxService;
        private Task _smtp;

        public ServiceHost Service { get; private set; }
        public ConcurrentQueue<MimeMessage> Mails { get; } = new();
        public int PrinterPort { get; } = ServiceHost.FreePort();
        public int DownPrinterPort { get; } = ServiceHost.FreePort();
        public string RoutedFolder => Path.Combine(_folder, "routed");
        public string DisabledFolder => Path.Combine(_folder, "disabled");
        public string ExecFolder => Path.Combine(_folder, "exec");

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(_folder);
            var accounts = Path.Combine(_folder, "accounts.json");
            File.WriteAllText(accounts, $$"""
                [ { "ApiKey": "{{ApiKey}}", "FaxNumber": "+15550100100",
                    "Account": { "Account": "test", "Name": "Test Account", "AccountId": 7, "Ports": 2, "Enabled": true } } ]
                """);
            _faxService = new FaxServiceHost(new FaxServiceOptions { DataFile = accounts, WorkFolder = _folder, Port = 0, PushPort = 0 });
            await _faxService.StartAsync();

            var smtpPort = ServiceHost.FreePort();
            var provider = new SmtpServer.ComponentModel.ServiceProvider();
            provider.Add(new MailSink(Mails));
            var options = new SmtpServerOptionsBuilder().ServerName("localhost")
                .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, smtpPort))).Build();
            _smtp = new SmtpServer.SmtpServer(options, provider).StartAsync(_stop.Token);

            // the service trusts the stand-in's self-signed certificate, as ready-028.sh makes a machine do
            Service = new ServiceHost(settings =>
            {
                settings["Settings"]!["ServiceUrl"] = $"https://127.0.0.1:{_faxService.Port}/rest/3.0/api";
                settings["Settings"]!["ApiKey"] = ApiKey;
                settings["Settings"]!["Email"]!["Port"] = smtpPort;
            }, new Dictionary<string, string> { ["SSL_CERT_FILE"] = _faxService.CertificateFile });

            using var client = Service.CreateClient();
            await ServiceHost.SignInAsync(client, "admin", "password");
            await AddRouteAsync(client, "1001", "0", RoutedFolder, true);
            await AddRouteAsync(client, "1002", "1", "desk@example.test", true);
            await AddRouteAsync(client, "1003", "2", "127.0.0.1:" + PrinterPort, true);
            await AddRouteAsync(client, "1004", "0", DisabledFolder, false);
            await AddRouteAsync(client, "1005", "2", "127.0.0.1:" + DownPrinterPort, true);
            Directory.CreateDirectory(ExecFolder);
            await AddRouteAsync(client, "1006", "3", "cp %1 " + ExecFolder, true);
            // received faxes reach the receiver through the scheduler's push channel
            await WaitUntil(() => _faxService.PushListenerCount > 0);
        }

        private static async Task AddRouteAsync(HttpClient client, string id, string type, string path, bool enabled)
        {
            var response = await ServiceHost.PostFormAsync(client, "/Routes/Create", "/Routes/Update",
                ("Id", id), ("Description", ""), ("Type", type), ("Path", path), ("Format", "0"), ("Form", "0"),
                ("Enabled", enabled ? "true" : "false"), ("OriginalId", ""));
            Assert.DoesNotContain("validation-summary-errors", await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Drops a fax from 5550199 into the stand-in's inbox: into a folder named after the called
        /// number, or with null into the account's own (its number is called).
        /// </summary>
        public void Drop(string calledNumber)
        {
            var folder = _faxService.InboxFolder(_faxService.Accounts[0]);
            if (calledNumber != null)
                folder = Path.Combine(folder, calledNumber);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "5550199.tif"), JobIntakeTests.MakeTiff(1));
        }

        /// <summary>
        /// The job id of the Inbox row of the fax to the called number, once it is stored.
        /// </summary>
        public async Task<string> WaitForInboxAsync(string calledNumber)
        {
            string jobId = null;
            await WaitUntil(() =>
            {
                using var db = new SqliteConnection("Data Source=" + Path.Combine(Service.Folder, "eris.db"));
                db.Open();
                using var command = db.CreateCommand();
                command.CommandText = "SELECT JobId FROM Inbox WHERE CalledNumber = $called";
                command.Parameters.AddWithValue("$called", calledNumber);
                using var reader = command.ExecuteReader();
                jobId = reader.Read() ? reader.GetGuid(0).ToString() : null;
                return jobId != null;
            });
            return jobId;
        }

        public List<string> UnreadFaxes()
        {
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (_, cert, _, _) => cert?.GetCertHashString() == _faxService.Certificate.GetCertHashString()
            };
            using var client = new GartaRixClient(handler) { ServiceAddress = $"https://127.0.0.1:{_faxService.Port}/rest/3.0/api" };
            client.SetCredentials(ApiKey);
            return client.GetUnreadFaxList(0).Select(f => f.JobId.ToString()).ToList();
        }

        public static async Task WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                await Task.Delay(200);
            Assert.True(condition());
        }

        public async Task DisposeAsync()
        {
            Service?.Dispose();
            _stop.Cancel();
            try
            {
                await _smtp;
            }
            catch (OperationCanceledException)
            {
            }
            await _faxService.DisposeAsync();
            Directory.Delete(_folder, true);
        }
    }

    private sealed class MailSink : MessageStore
    {
        private readonly ConcurrentQueue<MimeMessage> _mails;

        public MailSink(ConcurrentQueue<MimeMessage> mails)
        {
            _mails = mails;
        }

        public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            _mails.Enqueue(MimeMessage.Load(new MemoryStream(buffer.ToArray())));
            return Task.FromResult(SmtpResponse.Ok);
        }
    }

    /// <summary>
    /// An LPD printer (RFC 1179) on 127.0.0.1 that takes print jobs: receive-job with its control
    /// and data files, each acknowledged.
    /// </summary>
    private sealed class LpdListener : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly bool _ackData;

        public LpdListener(int port, bool ackData = true)
        {
            _ackData = ackData;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _ = AcceptAsync();
        }

        public ConcurrentQueue<(string Control, byte[] Data)> Jobs { get; } = new();

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                using (client)
                {
                    var stream = client.GetStream();
                    ReadLine(stream); // 02 queue
                    stream.WriteByte(0);
                    string control = null;
                    byte[] data = null;
                    int command;
                    // 02 control file, 03 data file: "count name", then count bytes and a zero byte
                    while ((command = stream.ReadByte()) > 0)
                    {
                        var bytes = new byte[int.Parse(ReadLine(stream).Split(' ')[0]) + 1];
                        stream.WriteByte(0);
                        await stream.ReadExactlyAsync(bytes);
                        if (command == 3 && !_ackData)
                            break;
                        stream.WriteByte(0);
                        if (command == 2)
                            control = Encoding.ASCII.GetString(bytes, 0, bytes.Length - 1);
                        else
                            data = bytes[..^1];
                    }
                    Jobs.Enqueue((control, data));
                }
            }
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                line.Append((char)b);
            return line.ToString();
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
