/*
 * Starts the push listener program as a child process against a fax service host created in the
 * test, then checks its console output line by line. It expects the account first, then the opened
 * push channel, then one line for a fax dropped into the inbox and one for a fax sent through a
 * separate client. Output lines are queued from the process's output event and consumed in order
 * by WaitFor, which skips lines that don't match. The finally block kills the program and disposes
 * the host before the work folder is deleted.
 */
using Xunit;
using System.Collections.Concurrent;
using System.Diagnostics;
using FaxService;
using GartaRix.Client;

namespace Client.Tests;

/// <summary>
/// 028's program run as its README says, against the fax-service stand-in on 127.0.0.1:443
/// with the shipped accounts, after stubs/ready-028.sh (hosts entry, trusted certificate).
/// </summary>
public class PushListenerProgramTests
{
    [Fact]
    public async Task Prints_the_account_then_each_inbound_fax_and_outbound_status()
    {
        var folder = Directory.CreateTempSubdirectory("push-listener-").FullName;
        // A short CompleteAfter lets the outbound status line arrive well within WaitFor's limit.
        var host = new FaxServiceHost(new FaxServiceOptions { WorkFolder = folder, PushPort = 0, CompleteAfter = TimeSpan.FromMilliseconds(300) });
        await host.StartAsync();
        var lines = new BlockingCollection<string>();
        Process program = null;
        try
        {
            // The script path climbs five folders from the test output folder. The script is
            // waited on before the program starts, so its setup is in place when the program
            // connects.
            var script = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/ready-028.sh"));
            using (var ready = Process.Start("sh", new[] { script, host.CertificateFile }))
                ready.WaitForExit();

            program = new Process { StartInfo = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "NewClientTest.dll")) { RedirectStandardOutput = true } };
            // OutputDataReceived reports end of stream with null Data; skipping it keeps null out
            // of the queue WaitFor reads.
            program.OutputDataReceived += (_, e) => { if (e.Data != null) lines.Add(e.Data); };
            program.Start();
            program.BeginOutputReadLine();
            // The account line carries the account as JSON, which is checked for its name.
            Assert.Contains("\"Name\":\"Demo Account\"", WaitFor(lines, "Got account:"));
            WaitFor(lines, "Push channel opened");
            await FaxServiceRun.WaitUntil(() => host.PushListenerCount == 1);

            // The file goes straight into the first account's inbox, and its name, 15550100777, is
            // expected back as the CallingNumber.
            File.WriteAllBytes(Path.Combine(host.InboxFolder(host.Accounts[0]), "15550100777.tif"), FaxServiceRun.MakeTiff(2));
            Assert.Contains("\"CallingNumber\":\"15550100777\"", WaitFor(lines, "PUSH INBOUND: "));

            // This client accepts only the host's own certificate, matched by thumbprint.
            var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, cert, _, _) => cert?.Thumbprint == host.Certificate.Thumbprint };
            using var client = new GartaRixClient(handler) { ServiceAddress = $"https://127.0.0.1:{host.Port}/rest/3.0/api" };
            client.SetCredentials(host.Accounts[0].ApiKey);
            var accepted = await client.SendFaxAsync(new FaxSend { DialNumber = "5550001", FaxImage = FaxServiceRun.MakeTiff(1) });
            // The outbound push line must carry the job id the send returned.
            Assert.Contains(accepted.JobId.ToString(), WaitFor(lines, "PUSH OUTBOUND: "));
        }
        finally
        {
            if (program != null && !program.HasExited)
                program.Kill();
            await host.DisposeAsync();
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Takes lines in order and drops those not starting with the prefix, so a later call sees only
    /// newer output. The 30 seconds apply to each wait for a new line, not to the whole search;
    /// only a 30-second silence throws.
    /// </summary>
    private static string WaitFor(BlockingCollection<string> lines, string start)
    {
        while (lines.TryTake(out var line, TimeSpan.FromSeconds(30)))
        {
            if (line.StartsWith(start))
                return line;
        }
        throw new TimeoutException("no line starting " + start);
    }
}
