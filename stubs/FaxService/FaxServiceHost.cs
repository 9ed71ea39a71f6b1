// Stands in for the hosted fax service that GartaRix.Client (003) talks to: its REST API under
// /rest/3.0/api and its TLS push channel. Plain and in memory: accounts and API keys come from a
// data file, sends are accepted and completed after a delay, received faxes are TIFF files dropped
// into an inbox folder per account (a subfolder names the called number). It listens on 127.0.0.1
// only, with its own self-signed certificate.
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using BitMiracle.LibTiff.Classic;
using GartaRix.Client;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FaxService;

public class FaxServiceOptions
{
    /// <summary>Accounts file (JSON list of AccountEntry).</summary>
    public string DataFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "accounts.json");
    /// <summary>Holds the certificate (faxservice.pfx, faxservice.crt) and inbox/&lt;account&gt;/.</summary>
    public string WorkFolder { get; set; } = Path.Combine(Path.GetTempPath(), "gartarix-faxservice");
    /// <summary>HTTPS port of the REST API; 0 picks a free one.</summary>
    public int Port { get; set; } = 443;
    /// <summary>TLS port of the push channel; 0 picks a free one.</summary>
    public int PushPort { get; set; } = 4443;
    /// <summary>Time from accepting a send to its completion.</summary>
    public TimeSpan CompleteAfter { get; set; } = TimeSpan.FromSeconds(3);
    /// <summary>Dial numbers whose sends end as LineBusy instead of Success.</summary>
    public string[] BusyNumbers { get; set; } = Array.Empty<string>();
    /// <summary>Names the certificate is made for (127.0.0.1 is always added).</summary>
    public string[] HostNames { get; set; } = { "connect.gartarix.net", "localhost" };
}

/// <summary>An account of the data file: the FaxAccount served plus its credentials.</summary>
public class AccountEntry
{
    public string ApiKey { get; set; }
    public string User { get; set; }
    public string Password { get; set; }
    public string FaxNumber { get; set; }
    public FaxAccount Account { get; set; }
}

public class FaxServiceHost : IAsyncDisposable
{
    private const string DataMessageType = "data";
    private readonly FaxServiceOptions _options;
    private readonly List<AccountEntry> _accounts;
    private readonly ConcurrentDictionary<Guid, (AccountEntry Account, FaxStatus Status)> _jobs = new();
    private readonly ConcurrentDictionary<AccountEntry, List<InboxItem>> _inbox = new();
    private readonly ConcurrentDictionary<PushConnection, AccountEntry> _listeners = new();
    private readonly CancellationTokenSource _stop = new();
    private WebApplication _app;
    private TcpListener _pushListener;
    private ILogger _log;

    public FaxServiceHost(FaxServiceOptions options)
    {
        _options = options;
        _accounts = JsonConvert.DeserializeObject<List<AccountEntry>>(File.ReadAllText(options.DataFile));
    }

    public X509Certificate2 Certificate { get; private set; }
    public string CertificateFile => Path.Combine(_options.WorkFolder, "faxservice.crt");
    public int Port { get; private set; }
    public int PushPort { get; private set; }
    public IReadOnlyList<AccountEntry> Accounts => _accounts;
    /// <summary>Push connections logged in now.</summary>
    public int PushListenerCount => _listeners.Count;

    public string InboxFolder(AccountEntry account) => Path.Combine(_options.WorkFolder, "inbox", account.Account.Account);

    public async Task StartAsync()
    {
        Directory.CreateDirectory(_options.WorkFolder);
        Certificate = LoadOrCreateCertificate();
        foreach (var account in _accounts)
        {
            _inbox[account] = new List<InboxItem>();
            Directory.CreateDirectory(InboxFolder(account));
        }

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Information);
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, _options.Port, l => l.UseHttps(Certificate)));
        _app = builder.Build();
        _log = _app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("FaxService");
        MapRoutes(_app.MapGroup("/rest/3.0/api"));
        await _app.StartAsync();
        Port = new Uri(_app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First()).Port;

        _pushListener = new TcpListener(IPAddress.Loopback, _options.PushPort);
        _pushListener.Start();
        PushPort = ((IPEndPoint)_pushListener.LocalEndpoint).Port;
        _ = Task.Run(AcceptPushAsync);
        _ = Task.Run(WatchInboxAsync);
    }

    /// <summary>Completes when the host is told to stop (Ctrl+C, SIGTERM).</summary>
    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        _pushListener?.Stop();
        foreach (var connection in _listeners.Keys)
            connection.Close();
        if (_app != null)
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }

    private X509Certificate2 LoadOrCreateCertificate()
    {
        string pfx = Path.Combine(_options.WorkFolder, "faxservice.pfx");
        if (File.Exists(pfx))
            return X509CertificateLoader.LoadPkcs12FromFile(pfx, null);

        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=GartaRix fax service stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        foreach (var name in _options.HostNames)
            names.AddDnsName(name);
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        File.WriteAllBytes(pfx, created.Export(X509ContentType.Pfx));
        File.WriteAllText(CertificateFile, created.ExportCertificatePem() + "\n");
        return X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
    }

    // ---- REST ----

    private void MapRoutes(RouteGroupBuilder api)
    {
        api.MapGet("accounts", Handler(c => Authorized(c, a => Json(a.Account))));

        api.MapPost("outbox", Handler(c => Authorized(c, async a =>
        {
            using var reader = new StreamReader(c.Request.Body);
            var fax = JsonConvert.DeserializeObject<FaxSend>(await reader.ReadToEndAsync());
            var status = new FaxStatus
            {
                JobId = Guid.NewGuid(),
                FaxResult = FaxResult.InProgress,
                State = FaxState.Dialing,
                DialNumber = fax.DialNumber,
                Tag = fax.Tag
            };
            _jobs[status.JobId.Value] = (a, status);
            _log.LogInformation("{Account}: send {JobId} to {Number} accepted", a.Account.Account, status.JobId, fax.DialNumber);
            int pages = fax.TotalPages > 0 ? fax.TotalPages : CountPages(fax.FaxImage);
            _ = CompleteLaterAsync(a, status.JobId.Value, pages);
            Push(a, "FaxStatus", status);
            return Json(status);
        })));

        api.MapPost("status", Handler(c => Authorized(c, async a =>
        {
            var form = await c.Request.ReadFormAsync();
            var list = form["ids"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(id => Guid.TryParse(id, out var g) && _jobs.TryGetValue(g, out var job) && job.Account == a ? job.Status : null)
                .Where(s => s != null)
                .ToList();
            return Json(list);
        })));

        api.MapGet("inbox", Handler(c => Authorized(c, a => InboxAsync(c, a))));

        // The push port is public; the push channel itself asks for the credentials.
        api.MapGet("push", () => Json(new { Port = PushPort }));
    }

    // Typed as a Delegate so that the returned IResult is written to the response.
    private static Delegate Handler(Func<HttpContext, Task<IResult>> handler) => handler;

    private async Task<IResult> InboxAsync(HttpContext c, AccountEntry a)
    {
        var q = c.Request.Query;
        var items = _inbox[a];
        Guid.TryParse(q["id"], out var id);
        InboxItem item;
        switch (q["a"].ToString())
        {
            case "unread":
                int.TryParse(q["wait"], out int wait);
                var until = DateTime.UtcNow.AddSeconds(wait);
                while (Unread(items).Count == 0 && DateTime.UtcNow < until)
                    await Task.Delay(250, c.RequestAborted);
                return Json(new { UnreadFaxes = Unread(items).Count });
            case "list":
                int.TryParse(q["count"], out int count);
                var unread = Unread(items);
                return Json((count > 0 ? unread.Take(count) : unread).Select(i => Copy(i.Fax, false)).ToList());
            case "next":
                item = Unread(items).FirstOrDefault();
                return item == null ? Results.NoContent() : Json(Copy(item.Fax, q["download"] == "true"));
            case "get":
                item = Find(items, id);
                return item == null ? Results.NotFound() : Json(Copy(item.Fax, true));
            case "received":
                item = Find(items, id);
                if (item == null)
                    return Results.NotFound();
                item.Received = true;
                if (q["delete"] == "true")
                    lock (items) items.Remove(item);
                _log.LogInformation("{Account}: fax {JobId} marked received", a.Account.Account, id);
                return Json(new { });
            default:
                return Results.BadRequest();
        }
    }

    private async Task<IResult> Authorized(HttpContext c, Func<AccountEntry, Task<IResult>> handler)
    {
        var account = Authenticate(c.Request.Headers.Authorization.ToString());
        if (account == null)
        {
            _log.LogWarning("401 for {Path}", c.Request.Path);
            return Results.Unauthorized();
        }
        return await handler(account);
    }

    private Task<IResult> Authorized(HttpContext c, Func<AccountEntry, IResult> handler) =>
        Authorized(c, a => Task.FromResult(handler(a)));

    private AccountEntry Authenticate(string header)
    {
        if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return FindAccount(header.Substring(7), null, null);
        if (header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
                int colon = pair.IndexOf(':');
                return colon < 0 ? null : FindAccount(null, pair.Substring(0, colon), pair.Substring(colon + 1));
            }
            catch (FormatException)
            {
                return null;
            }
        }
        return null;
    }

    private AccountEntry FindAccount(string apiKey, string user, string password) =>
        _accounts.FirstOrDefault(a => apiKey != null
            ? a.ApiKey == apiKey
            : user != null && a.User == user && a.Password == password);

    private static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

    // ---- sends ----

    private async Task CompleteLaterAsync(AccountEntry account, Guid jobId, int pages)
    {
        try
        {
            await Task.Delay(_options.CompleteAfter, _stop.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        var status = _jobs[jobId].Status;
        var done = new FaxStatus
        {
            JobId = jobId,
            FaxResult = FaxResult.Success,
            State = FaxState.Idle,
            DialNumber = status.DialNumber,
            Tag = status.Tag,
            PagesDelivered = pages,
            ConnectTime = 20 * Math.Max(pages, 1),
            ConnectSpeed = 14400,
            RemoteId = status.DialNumber,
            CompletedOn = DateTime.UtcNow
        };
        if (_options.BusyNumbers.Contains(status.DialNumber))
        {
            done.FaxResult = FaxResult.LineBusy;
            done.PagesDelivered = 0;
            done.ConnectTime = 0;
            done.ConnectSpeed = 0;
            done.RemoteId = null;
        }
        _jobs[jobId] = (account, done);
        _log.LogInformation("{Account}: send {JobId} completed, {Result}, {Pages} page(s)", account.Account.Account, jobId, done.FaxResult, done.PagesDelivered);
        Push(account, "FaxStatus", done);
    }

    private static int CountPages(byte[] image)
    {
        if (image == null)
            return 0;
        if (image.Length > 4 && Encoding.ASCII.GetString(image, 0, 5) == "%PDF-")
        {
            using var pdf = UglyToad.PdfPig.PdfDocument.Open(image);
            return pdf.NumberOfPages;
        }
        using var tiff = Tiff.ClientOpen("image", "r", new MemoryStream(image), new TiffStream());
        return tiff?.NumberOfDirectories() ?? 0;
    }

    // ---- inbox ----

    private class InboxItem
    {
        public FaxReceive Fax;
        public bool Received;
    }

    private static List<InboxItem> Unread(List<InboxItem> items)
    {
        lock (items)
            return items.Where(i => !i.Received).ToList();
    }

    private static InboxItem Find(List<InboxItem> items, Guid id)
    {
        lock (items)
            return items.FirstOrDefault(i => i.Fax.JobId == id);
    }

    /// <summary>The fax as served: with or without its image.</summary>
    private static JObject Copy(FaxReceive fax, bool withImage)
    {
        var json = JObject.FromObject(fax);
        if (!withImage)
            json[nameof(FaxReceive.FaxImage)] = null;
        return json;
    }

    /// <summary>
    /// Takes each .tif/.tiff file left in an account's inbox folder for a second as a received fax
    /// (calling number = file name; called number = the name of the subfolder it was dropped in,
    /// else the account's fax number), removes the file and pushes the fax.
    /// </summary>
    private async Task WatchInboxAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            foreach (var account in _accounts)
            {
                foreach (var file in Directory.EnumerateFiles(InboxFolder(account), "*", SearchOption.AllDirectories))
                {
                    string ext = Path.GetExtension(file).ToLowerInvariant();
                    if ((ext != ".tif" && ext != ".tiff") || File.GetLastWriteTimeUtc(file) > DateTime.UtcNow.AddSeconds(-1))
                        continue;
                    try
                    {
                        Receive(account, file);
                    }
                    catch (Exception ex)
                    {
                        _log.LogError("inbox {File}: {Error}", file, ex.Message);
                    }
                }
            }
            try
            {
                await Task.Delay(500, _stop.Token);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    private void Receive(AccountEntry account, string file)
    {
        var image = File.ReadAllBytes(file);
        File.Delete(file);
        int pages = CountPages(image);
        string caller = Path.GetFileNameWithoutExtension(file);
        string folder = Path.GetDirectoryName(file);
        string called = folder == InboxFolder(account) ? account.FaxNumber : Path.GetFileName(folder);
        var fax = new FaxReceive
        {
            JobId = Guid.NewGuid(),
            FaxResult = FaxResult.Success,
            PagesReceived = pages,
            ConnectTime = 20 * Math.Max(pages, 1),
            ConnectSpeed = 14400,
            RemoteId = caller,
            CallingNumber = caller,
            CalledNumber = called,
            ReceivedOn = DateTime.UtcNow,
            FaxImage = image,
            TransactionType = TransactionType.Fax,
            DocumentParams = new DocumentParams
            {
                Type = "image/tiff",
                Length = image.Length,
                Hash = Convert.ToHexString(SHA256.HashData(image)).ToLowerInvariant(),
                Name = Path.GetFileName(file)
            }
        };
        var items = _inbox[account];
        lock (items)
            items.Add(new InboxItem { Fax = fax });
        _log.LogInformation("{Account}: fax {JobId} received from {File}, {Pages} page(s)", account.Account.Account, fax.JobId, Path.GetFileName(file), pages);
        Push(account, "FaxReceive", Copy(fax, false));
    }

    // ---- push ----

    private void Push(AccountEntry account, string dataType, object data)
    {
        var message = new JObject
        {
            ["type"] = DataMessageType,
            ["dataType"] = dataType,
            ["data"] = JToken.FromObject(data)
        };
        foreach (var pair in _listeners.Where(p => p.Value == account))
            _ = pair.Key.SendAsync(message);
    }

    private async Task AcceptPushAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient tcp;
            try
            {
                tcp = await _pushListener.AcceptTcpClientAsync(_stop.Token);
            }
            catch (Exception)
            {
                break;
            }
            _ = Task.Run(() => ServePushAsync(tcp));
        }
    }

    private async Task ServePushAsync(TcpClient tcp)
    {
        var connection = new PushConnection(tcp);
        try
        {
            await connection.Ssl.AuthenticateAsServerAsync(Certificate);
            using var reader = new JsonTextReader(new StreamReader(connection.Ssl, Encoding.UTF8)) { SupportMultipleContent = true };
            AccountEntry account = null;
            while (await reader.ReadAsync(_stop.Token))
            {
                if (reader.TokenType != JsonToken.StartObject)
                    continue;
                var message = await JObject.LoadAsync(reader, _stop.Token);
                if (account != null)
                    continue;
                string type = (string)message["type"];
                connection.AddLength = (bool?)message["settings"]?["addResponseLength"] ?? false;
                account = type == "authenticateApiKey" ? FindAccount((string)message["apiKey"] ?? string.Empty, null, null)
                    : type == "authenticateUser" ? FindAccount(null, (string)message["user"], (string)message["password"])
                    : null;
                await connection.SendAsync(new JObject
                {
                    ["type"] = "authenticateResponse",
                    ["success"] = account != null,
                    ["message"] = account != null ? null : "Unauthorized"
                });
                if (account == null)
                {
                    _log.LogWarning("push: login refused");
                    break;
                }
                _listeners[connection] = account;
                _log.LogInformation("{Account}: push listener connected", account.Account.Account);
            }
        }
        catch (Exception ex)
        {
            _log.LogDebug("push connection: {Error}", ex.Message);
        }
        finally
        {
            if (_listeners.TryRemove(connection, out var account))
                _log.LogInformation("{Account}: push listener disconnected", account.Account.Account);
            connection.Close();
        }
    }

    private class PushConnection
    {
        private readonly TcpClient _tcp;
        private readonly SemaphoreSlim _write = new(1, 1);

        public PushConnection(TcpClient tcp)
        {
            _tcp = tcp;
            Ssl = new SslStream(tcp.GetStream(), false);
        }

        public SslStream Ssl { get; }
        public bool AddLength { get; set; }

        /// <summary>Writes a message: a 4-byte little-endian length (when asked for) and UTF-8 JSON.</summary>
        public async Task SendAsync(JObject message)
        {
            var json = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            await _write.WaitAsync();
            try
            {
                if (AddLength)
                {
                    var length = new byte[4];
                    BinaryPrimitives.WriteInt32LittleEndian(length, json.Length);
                    await Ssl.WriteAsync(length);
                }
                await Ssl.WriteAsync(json);
                await Ssl.FlushAsync();
            }
            catch (Exception)
            {
                Close();
            }
            finally
            {
                _write.Release();
            }
        }

        public void Close()
        {
            Ssl.Dispose();
            _tcp.Dispose();
        }
    }
}
