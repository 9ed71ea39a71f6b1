/*
 * These integration tests start IntegrationService in this process against the FaxServiceProcess
 * fixture, with Configuration pointed at a fresh temporary folder through its private static
 * fields. The service's log4net output is captured in a MemoryAppender, and the tests assert on
 * it. Each test writes local.config through StartService, drops job files into the send folder and
 * then polls with Eventually, or with the fixture's WaitForLine, for status files, log messages or
 * lines from the fax process. The constructor must redirect Configuration before any test calls
 * it. Dispose stops the service and undoes the settings, logging and folder changes, so tests
 * share only the fixture process and its accumulated output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using GartaRix.Client;
using GartaRix.IM;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace Module.Tests;

/// <summary>
/// 011 run in this process as its service start runs it, against the fax-service stand-in. Its
/// folder (local.config, Scripts), beside the program that started it, is a folder of the test.
/// </summary>
public sealed class IntegrationServiceTests : IClassFixture<FaxServiceProcess>, IDisposable
{
    private readonly FaxServiceProcess _faxService;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder; the "N" format
    /// gives 32 hex digits with no dashes.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "module-test-" + Guid.NewGuid().ToString("N"));
    private readonly MemoryAppender _log = new MemoryAppender();
    /// <summary>
    /// This stays null until StartService and is set back to null by StopService, so stopping
    /// twice, as a test and then Dispose may do, stops the service only once.
    /// </summary>
    private IntegrationService _service;

    public IntegrationServiceTests(FaxServiceProcess faxService)
    {
        _faxService = faxService;
        // The send and status folders become the send queue's path and the notification's path in
        // WriteConfiguration.
        Directory.CreateDirectory(Path.Combine(_folder, "send"));
        Directory.CreateDirectory(Path.Combine(_folder, "status"));
        Directory.CreateDirectory(Path.Combine(_folder, "Scripts"));
        // The scripts are copied from the test output's Scripts folder into the test folder, where
        // the service is pointed.
        foreach (string script in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts")))
            File.Copy(script, Path.Combine(_folder, "Scripts", Path.GetFileName(script)));
        // The fields are static and outlive a test instance, so _path gets this test's folder and
        // the other two are set to null, leaving no value from an earlier test.
        foreach (string field in new[] { "_path", "_configFile", "_scriptPath" })
            typeof(Configuration).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, field == "_path" ? _folder : null);
        // The appender is attached to the repository of the service's assembly, so Logged sees the
        // service's messages; Dispose resets this repository.
        BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(IntegrationService).Assembly), _log);
    }

    private string Send => Path.Combine(_folder, "send");
    private string Status => Path.Combine(_folder, "status");

    [Fact]
    public void StartRunsSchedulerMonitorAndReceiverAndStops()
    {
        StartService(FaxServiceProcess.ApiKey);

        // StartService waits only for the monitor's message, so the receiver's message may still
        // be pending and is polled for.
        Assert.True(Eventually(() => Logged("receiver thread started: " + Path.Combine(_folder, "receive"))));
        Assert.True(Logged("channels in service: 2"));
        Assert.True(Logged("scheduler thread started"));
        Assert.True(Logged("monitor thread started: " + Send));
        StopService();
        Assert.True(Logged("service stopped"));
    }

    [Fact]
    public void SendQueueJobsReachTheFaxServiceWithStatusFilesAndAttachmentsMerged()
    {
        string pdf = Pdf("letter.pdf", "A letter");
        string tiff = Tiff("page.tif", "A fax page");
        // These are in-memory changes to the service's settings object; Dispose calls Reload to
        // discard them for the next test.
        Settings["LocalRender"] = true;
        // the formatters that the shipped IM.exe.config names
        var config = new XmlDocument();
        config.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IM.exe.config"));
        // Only the inner text of the Formatters value element is copied.
        Settings["Formatters"] = config.SelectSingleNode("//setting[@name='Formatters']/value").InnerText;
        StartService(FaxServiceProcess.ApiKey);

        File.WriteAllText(Path.Combine(Send, "xml-job.xml"),
            $"<FaxJob><Recipient>5550100201</Recipient><Attachment>{tiff}</Attachment><Tag>xml-tag</Tag></FaxJob>");
        File.WriteAllText(Path.Combine(Send, "gfi-job.xml"),
            $"<faxmakerdata><fields><uid>gfi-tag</uid><attachment>{pdf}</attachment><attachment>{Tiff("second.tif", "Second")}</attachment></fields>" +
            "<recipients><fax><recipient><faxnumber>5550100203</faxnumber></recipient></fax></recipients></faxmakerdata>");

        // Status files take the job file's name through the {jobfile}.xml pattern that
        // WriteConfiguration sets.
        Assert.True(Eventually(() => File.Exists(Path.Combine(Status, "xml-job.xml")) && File.Exists(Path.Combine(Status, "gfi-job.xml")), 60));
        var status = new XmlDocument();
        status.Load(Path.Combine(Status, "xml-job.xml"));
        Assert.Equal("Success", status.SelectSingleNode("/FaxStatus/FaxResult").InnerText);
        Assert.Equal("xml-tag", status.SelectSingleNode("/FaxStatus/Tag").InnerText);
        // the PDF and the TIFF merged into one document, rendered to a two-page fax TIFF
        Assert.Contains("2 page(s)", File.ReadAllText(Path.Combine(Status, "gfi-job.xml")));
        Assert.Contains("<errorcode>0</errorcode>", File.ReadAllText(Path.Combine(Status, "gfi-job.xml")));
        Assert.False(File.Exists(pdf));

        // both of the account's 2 channels were busy until now; the next file starts a scan
        File.WriteAllText(Path.Combine(Send, "fcl-job.fcl"),
            $"{{{{begin}}}}\r\n{{{{fax 5550100202}}}}\r\n{{{{attach \"{tiff}\"}}}}\r\n{{{{end}}}}\r\n");
        File.Copy(tiff, Path.Combine(Send, "ctl.tif"));
        File.WriteAllText(Path.Combine(Send, "ctl-job.ctl"), "recipientAddress: 5550100204\r\nfilename: ctl.tif\r\ntrackingKey: ctl-tag\r\n");
        // WaitForLine gives null when no matching line appears in time, so NotNull asserts the job
        // was accepted within 10 s.
        Assert.NotNull(_faxService.WaitForLine(l => l.Contains("to 5550100202 accepted"), TimeSpan.FromSeconds(10)));
        Assert.NotNull(_faxService.WaitForLine(l => l.Contains("to 5550100204 accepted"), TimeSpan.FromSeconds(10)));

        // once those 2 are done, a mail with the TIFF attached, written beside it and sent
        Assert.True(Eventually(() => _log.GetEvents().Count(e => e.RenderedMessage.Contains("result: Success")) == 4, 30));
        File.WriteAllText(Path.Combine(Send, "eml-job.eml"), "x-sender: a@example.com\r\nx-receiver: 5550100205@example.com\r\n" +
            "From: a@example.com\r\nTo: 5550100205@example.com\r\nSubject: fax\r\nMessage-ID: <eml-tag@example.com>\r\n" +
            "Content-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\nContent-Type: image/tiff\r\nContent-Disposition: attachment; filename=eml.tif\r\n" +
            "Content-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(File.ReadAllBytes(tiff)) + "\r\n--b--\r\n");
        Assert.NotNull(_faxService.WaitForLine(l => l.Contains("to 5550100205 accepted"), TimeSpan.FromSeconds(10)));
        // An empty send folder means every job file was consumed, including the copied ctl.tif.
        Assert.True(Eventually(() => Directory.GetFiles(Send).Length == 0, 30));
    }

    [Fact]
    public void BusyNumberIsRedialledBusyRetryTimesThenReported()
    {
        string tiff = Tiff("page.tif", "Busy");
        StartService(FaxServiceProcess.ApiKey);
        File.WriteAllText(Path.Combine(Send, "busy.xml"),
            $"<FaxJob><Recipient>{FaxServiceProcess.BusyNumber}</Recipient><Attachment>{tiff}</Attachment></FaxJob>");

        // busy retry 1: the first call and one redial, then the status file
        Assert.True(Eventually(() => File.Exists(Path.Combine(Status, "busy.xml")), 90));
        var status = new XmlDocument();
        status.Load(Path.Combine(Status, "busy.xml"));
        Assert.Equal("LineBusy", status.SelectSingleNode("/FaxStatus/FaxResult").InnerText);
        // With busyretry 1 from WriteConfiguration, the number is called twice: the first call
        // plus one redial.
        Assert.Equal(2, _faxService.CountLines(l => l.Contains("to " + FaxServiceProcess.BusyNumber + " accepted")));
    }

    [Fact]
    public void BusyRedialSendsAnAttachmentDeletedWhenDoneAgainThenDeletesIt()
    {
        string tiff = Tiff("page.tif", "Busy");
        StartService(FaxServiceProcess.ApiKey);
        // The fixture process is shared by all tests and its output accumulates, so lines logged
        // before this test are counted first and subtracted.
        int accepted = _faxService.CountLines(l => l.Contains("to " + FaxServiceProcess.BusyNumber + " accepted"));
        File.WriteAllText(Path.Combine(Send, "busy.xml"),
            $"<FaxJob><Recipient>{FaxServiceProcess.BusyNumber}</Recipient><Attachment deleteWhenDone=\"1\">{tiff}</Attachment></FaxJob>");

        Assert.True(Eventually(() => File.Exists(Path.Combine(Status, "busy.xml")), 90));
        Assert.Equal(accepted + 2, _faxService.CountLines(l => l.Contains("to " + FaxServiceProcess.BusyNumber + " accepted")));
        // This assertion holds only if the attachment still existed for the redial and was removed
        // afterwards.
        Assert.True(Eventually(() => !File.Exists(tiff)));
    }

    [Fact]
    public void ReceivedFaxIsWrittenWithDescriptorUnderItsCalledNumberAndMarkedReceived()
    {
        string tiff = Tiff("incoming.tif", "Incoming");
        StartService(FaxServiceProcess.ApiKey);
        File.Copy(tiff, Path.Combine(_faxService.Inbox, "15550100999.tif"));

        // the demo account's number is +15550100100; the queue keeps its last 4 digits
        string folder = Path.Combine(_folder, "receive", "0100");
        Assert.True(Eventually(() => Directory.Exists(folder) && Directory.GetFiles(folder, "*.xml").Length == 1, 60));
        string descriptor = Directory.GetFiles(folder, "*.xml").Single();
        var fax = DataSerializer.Deserialize<FaxReceive>(File.ReadAllText(descriptor));
        Assert.Equal("15550100999", fax.CallingNumber);
        // The stored TIFF must be byte-for-byte the file dropped into the inbox.
        Assert.Equal(File.ReadAllBytes(tiff), File.ReadAllBytes(Path.ChangeExtension(descriptor, ".tif")));
        Assert.NotNull(_faxService.WaitForLine(l => l.Contains("fax " + fax.JobId + " marked received"), TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public void SetAccountStoresAnEncryptedPasswordThatLoadReadsBack()
    {
        // ConfigurationFile resolves under the test folder through the reflected _path, and no
        // service is started here.
        WriteConfiguration();

        Configuration.SetAccount("demo/admin", "demo-password");

        var file = new XmlDocument();
        file.Load(Configuration.ConfigurationFile);
        string stored = file.SelectSingleNode("/configuration/account/password").InnerText;
        // The stored password must differ from the plain text and still decode as non-empty
        // base64.
        Assert.NotEqual("demo-password", stored);
        Assert.NotEmpty(Convert.FromBase64String(stored));
        Assert.True(Configuration.Load());
        Assert.Equal("demo/admin", Configuration.Account.User);
        Assert.Equal("demo-password", Configuration.Account.Password);

        // notifications are optional
        XmlNode notifications = file.SelectSingleNode("/configuration/notifications");
        // Removing the notifications element must not stop Load, and both queues must still be
        // read.
        notifications.ParentNode.RemoveChild(notifications);
        file.Save(Configuration.ConfigurationFile);
        Assert.True(Configuration.Load());
        Assert.Equal(2, Configuration.Queues.Count);
    }

    [Fact]
    public void WrongAccountKeyOrTransportIsLoggedAndNothingIsSent()
    {
        string tiff = Tiff("page.tif", "Not sent");
        StartService("not-a-key");
        File.WriteAllText(Path.Combine(Send, "job.xml"),
            $"<FaxJob><Recipient>5550100301</Recipient><Attachment>{tiff}</Attachment></FaxJob>");

        Assert.True(Logged("gartarix account configuration invalid"));
        // A 4 s wait with no acceptance, while the job file stays in the send folder, shows
        // nothing was sent.
        Assert.Null(_faxService.WaitForLine(l => l.Contains("to 5550100301 accepted"), TimeSpan.FromSeconds(4)));
        Assert.True(File.Exists(Path.Combine(Send, "job.xml")));

        // a transport other than gartarix starts the service without its scheduler
        StopService();
        // StartService rewrites local.config, so the second start sees the other transport.
        StartService(FaxServiceProcess.ApiKey, "welsarix");
        Assert.True(Logged("transport is invalid"));
        Assert.True(File.Exists(Path.Combine(Send, "job.xml")));
    }

    [Fact]
    public void JobFilesThatCannotBeSentAreRenamedBad()
    {
        StartService(FaxServiceProcess.ApiKey);
        File.WriteAllText(Path.Combine(Send, "unknown.txt"), "no job format has this");
        File.WriteAllText(Path.Combine(Send, "missing.xml"),
            $"<FaxJob><Recipient>5550100401</Recipient><Attachment>{Path.Combine(_folder, "none.tif")}</Attachment></FaxJob>");

        Assert.True(Eventually(() => File.Exists(Path.Combine(Send, "unknown.bad")) && File.Exists(Path.Combine(Send, "missing.bad"))));
        Assert.True(Logged("file format unrecognized"));
        // a job file named as one already renamed .bad is renamed too
        File.WriteAllText(Path.Combine(Send, "unknown.txt"), "no job format has this");
        // The second file cannot take the name unknown.bad, which already exists, so it ends up as
        // a second file matching unknown*.bad.
        Assert.True(Eventually(() => !File.Exists(Path.Combine(Send, "unknown.txt")) && Directory.GetFiles(Send, "unknown*.bad").Length == 2));
        Assert.Null(_faxService.WaitForLine(l => l.Contains("to 5550100401 accepted"), TimeSpan.FromSeconds(1)));
    }

    public void Dispose()
    {
        // The service is stopped before its folder is deleted beneath it.
        StopService();
        Settings.Reload();
        log4net.LogManager.GetRepository(typeof(IntegrationService).Assembly).ResetConfiguration();
        // The recursive delete removes the queues, scripts, generated files and local.config
        // together.
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// local.config with a send queue (status files named after the job file) and a receive queue
    /// under a folder per called number.
    /// </summary>
    private void WriteConfiguration(string transport = "gartarix")
    {
        // In the verbatim interpolated string, {{jobfile}} yields the literal {jobfile}, while
        // "{number}" sits inside an interpolation expression as an ordinary string literal.
        // busyretry and busyinterval are both set to 1 so busy redials finish within the tests'
        // waits.
        File.WriteAllText(Configuration.ConfigurationFile, $@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <account><transport>{transport}</transport><service>{_faxService.ServiceUrl}</service><user></user><password></password></account>
  <defaults><localid>Module Tests</localid></defaults>
  <scheduler><busyretry>1</busyretry><busyinterval>1</busyinterval><callconcurrence>1</callconcurrence></scheduler>
  <notifications>
    <notification id=""status""><type>file</type><path>{Status}</path><pattern>{{jobfile}}.xml</pattern></notification>
  </notifications>
  <queues>
    <queue online=""1""><type>send</type><path>{Send}</path><notification>status</notification></queue>
    <queue online=""1""><type>receive</type><path>{Path.Combine(_folder, "receive", "{number}")}</path><routingDigits>4</routingDigits></queue>
  </queues>
</configuration>");
    }

    private void StartService(string apiKey, string transport = "gartarix")
    {
        WriteConfiguration(transport);
        // An empty user and the API key as the password are stored through the same call that
        // SetAccountStoresAnEncryptedPasswordThatLoadReadsBack checks.
        Configuration.SetAccount("", apiKey);
        _service = new IntegrationService();
        _service.OnStartConsole(new string[0]);
        // OnStart returns before the monitor thread watches the folder; a file made earlier waits
        // for its 60 s poll
        Assert.True(Eventually(() => Logged("monitor thread started: " + Send)));
        Thread.Sleep(500);
    }

    private void StopService()
    {
        if (_service != null)
            _service.Stop();
        _service = null;
    }

    /// <summary>
    /// The settings type is looked up by its full name in the service's assembly, and its static
    /// Default property gives the shared instance that Reload later restores.
    /// </summary>
    private static System.Configuration.ApplicationSettingsBase Settings =>
        (System.Configuration.ApplicationSettingsBase)typeof(IntegrationService).Assembly.GetType("GartaRix.IM.Properties.Settings")
            .GetProperty("Default").GetValue(null);

    private bool Logged(string message)
    {
        // This is a substring match over every event captured since the constructor, so a message
        // from an earlier step of the same test also counts.
        return _log.GetEvents().Any(e => e.RenderedMessage.Contains(message));
    }

    /// <summary>
    /// The condition is checked every 250 ms; past the deadline the method returns false instead of
    /// throwing, which leaves the assertion to the caller. The default of 10 s allows about 40
    /// checks.
    /// </summary>
    private static bool Eventually(Func<bool> condition, int seconds = 10)
    {
        DateTime until = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > until)
                return false;
            Thread.Sleep(250);
        }
        return true;
    }

    /// <summary>
    /// A one-page PDF with a line of text, written by ghostscript.
    /// </summary>
    private string Pdf(string name, string text)
    {
        string file = Path.Combine(_folder, name);
        // The -c PostScript sets 30-point Helvetica, draws the text at 72,700 and emits one page;
        // -o names the output and ends the run.
        Ghostscript($"-sDEVICE=pdfwrite -o \"{file}\" -c \"/Helvetica findfont 30 scalefont setfont 72 700 moveto ({text}) show showpage\"");
        return file;
    }

    /// <summary>
    /// A one-page fax TIFF (CCITT G4, 204x196 dpi) of such a PDF.
    /// </summary>
    private string Tiff(string name, string text)
    {
        // The intermediate PDF is named after the TIFF, for example page.tif.pdf, and stays in the
        // test folder.
        string pdf = Pdf(name + ".pdf", text);
        string file = Path.Combine(_folder, name);
        Ghostscript($"-sDEVICE=tiffg4 -r204x196 -o \"{file}\" \"{pdf}\"");
        return file;
    }

    private static void Ghostscript(string arguments)
    {
        // Without shell execution "gs" is resolved as a program on the path, -q silences its
        // banner, and a non-zero exit code fails the test.
        using (var gs = Process.Start(new ProcessStartInfo("gs", "-q -dSAFER " + arguments) { UseShellExecute = false }))
        {
            gs.WaitForExit();
            Assert.Equal(0, gs.ExitCode);
        }
    }
}
