/*
 * StartAsync writes a one-account data file into a fresh temporary folder and starts the host on
 * it, setting Host, so every other member needs a run made by StartAsync. Tests then take clients
 * or a validation callback bound to that host, poll with WaitUntil, build TIFF input with
 * MakeTiff, and finish with DisposeAsync, which stops the host before it deletes the folder.
 */
using Xunit;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using BitMiracle.LibTiff.Classic;
using FaxService;
using GartaRix.Client;

namespace Client.Tests;

/// <summary>
/// The fax-service stand-in started in-process on 127.0.0.1 (free ports, own certificate and
/// folder), with clients that trust only its certificate.
/// </summary>
internal sealed class FaxServiceRun : IAsyncDisposable
{
    /// <summary>
    /// StartAsync writes these constants into accounts.json, so tests can sign in with them and
    /// compare the account name they get back.
    /// </summary>
    public const string ApiKey = "test-key";
    public const string User = "test/user";
    public const string Password = "test-password";
    public const string AccountName = "Test Account";

    /// <summary>
    /// A new Guid per run keeps each run's accounts file and inboxes apart from other runs.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "client-tests-" + Guid.NewGuid().ToString("N"));

    public FaxServiceHost Host { get; private set; }

    public static async Task<FaxServiceRun> StartAsync()
    {
        var run = new FaxServiceRun();
        Directory.CreateDirectory(run._folder);
        string data = Path.Combine(run._folder, "accounts.json");
        // With $$ only double braces interpolate, so the single braces stay literal JSON.
        File.WriteAllText(data, $$"""
            [ { "ApiKey": "{{ApiKey}}", "User": "{{User}}", "Password": "{{Password}}", "FaxNumber": "+15550100100",
                "Account": { "Account": "test", "Name": "{{AccountName}}", "AccountId": 7, "Ports": 2, "Enabled": true } } ]
            """);
        // Port 0 for both ports lets the host pick free ones; NewClient reads the chosen one back
        // from Host.Port.
        run.Host = new FaxServiceHost(new FaxServiceOptions
        {
            DataFile = data,
            WorkFolder = run._folder,
            Port = 0,
            PushPort = 0,
            CompleteAfter = TimeSpan.FromMilliseconds(300)
        });
        await run.Host.StartAsync();
        return run;
    }

    public GartaRixClient NewClient()
    {
        var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, cert, _, _) => IsServiceCertificate(cert)
        };
        return new GartaRixClient(handler) { ServiceAddress = $"https://127.0.0.1:{Host.Port}/rest/3.0/api" };
    }

    public RemoteCertificateValidationCallback Validation => (_, cert, _, _) => IsServiceCertificate(cert);

    /// <summary>
    /// Only a certificate whose hash equals the host's own passes; a null certificate fails, and
    /// the policy errors handed to the callbacks are never looked at.
    /// </summary>
    private bool IsServiceCertificate(X509Certificate cert) =>
        cert != null && cert.GetCertHashString() == Host.Certificate.GetCertHashString();

    /// <summary>
    /// The inbox of the first account the host holds, the only one the data file lists.
    /// </summary>
    public string Inbox => Host.InboxFolder(Host.Accounts[0]);

    public static async Task WaitUntil(Func<bool> condition)
    {
        // Up to 100 checks 100 ms apart, about ten seconds, then one final check asserted, so a
        // condition that never holds fails the test.
        for (int i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition());
    }

    public static byte[] MakeTiff(int pages)
    {
        var stream = new MemoryStream();
        // Every page is 16 by 8 one-bit pixels, uncompressed, so each row is 2 bytes; all-zero
        // rows under MINISWHITE make the page white.
        using (var tiff = Tiff.ClientOpen("test", "w", stream, new TiffStream()))
        {
            for (int page = 0; page < pages; page++)
            {
                tiff.SetField(TiffTag.IMAGEWIDTH, 16);
                tiff.SetField(TiffTag.IMAGELENGTH, 8);
                tiff.SetField(TiffTag.BITSPERSAMPLE, 1);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
                tiff.SetField(TiffTag.COMPRESSION, Compression.NONE);
                tiff.SetField(TiffTag.ROWSPERSTRIP, 8);
                tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                tiff.SetField(TiffTag.PAGENUMBER, page, pages);
                for (int row = 0; row < 8; row++)
                    tiff.WriteScanline(new byte[2], row);
                tiff.WriteDirectory();
            }
        }
        // ToArray also works on a MemoryStream that disposing the Tiff may have closed.
        return stream.ToArray();
    }

    public async ValueTask DisposeAsync()
    {
        await Host.DisposeAsync();
        // An IOException on delete is swallowed, leaving the folder behind rather than failing the
        // test.
        try
        {
            Directory.Delete(_folder, true);
        }
        catch (IOException)
        {
        }
    }
}
