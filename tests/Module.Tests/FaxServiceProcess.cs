using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace Module.Tests;

/// <summary>
/// The fax-service stand-in (stubs/FaxService, net10.0) run as a process on 127.0.0.1 with free
/// ports and its own folder and certificate. Mono's TLS trusts that certificate through a user
/// trust store of this process's own (XDG_CONFIG_HOME in the stand-in's folder, so that test runs
/// beside each other share none), and checks the name, so the service is reached as localhost.
/// </summary>
public sealed class FaxServiceProcess : IDisposable
{
    public const string ApiKey = "YOURAPIKEYHERE";
    /// <summary>Sends to this number end as LineBusy.</summary>
    public const string BusyNumber = "5550100501";

    private readonly Process _process;
    private readonly List<string> _lines = new List<string>();

    public FaxServiceProcess()
    {
        Folder = Path.Combine(Path.GetTempPath(), "module-tests-" + Guid.NewGuid().ToString("N"));
        string service = typeof(FaxServiceProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .First(a => a.Key == "FaxService").Value;
        _process = Start("dotnet", $"\"{service}\" --work \"{Folder}\" --port 0 --push-port 0 --complete-after 1 --busy {BusyNumber}", true);
        string banner = WaitForLine(l => l.StartsWith("fax service stand-in: "), TimeSpan.FromSeconds(60));
        ServiceUrl = "https://localhost:" + Regex.Match(banner, @"127\.0\.0\.1:(\d+)/").Groups[1].Value + "/rest/3.0/api";

        string certificate = Path.Combine(Folder, "faxservice.crt");
        string hash = Start("openssl", $"x509 -hash -noout -in \"{certificate}\"", false).StandardOutput.ReadToEnd().Trim();
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
        string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
        Directory.CreateDirectory(store);
        File.Copy(certificate, Path.Combine(store, hash + ".0"));
    }

    public string Folder { get; }
    public string ServiceUrl { get; }
    public string Inbox => Path.Combine(Folder, "inbox", "demo");

    /// <summary>
    /// Waits for a line of the stand-in's log that matches; the line, or null after the timeout.
    /// </summary>
    public string WaitForLine(Func<string, bool> match, TimeSpan timeout)
    {
        DateTime until = DateTime.UtcNow + timeout;
        do
        {
            lock (_lines)
            {
                string line = _lines.FirstOrDefault(match);
                if (line != null)
                    return line;
            }
            Thread.Sleep(200);
        } while (DateTime.UtcNow < until);
        return null;
    }

    public int CountLines(Func<string, bool> match)
    {
        lock (_lines)
            return _lines.Count(match);
    }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
        Directory.Delete(Folder, true);
    }

    private Process Start(string program, string arguments, bool collect)
    {
        var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        if (collect)
        {
            process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data.Trim()); };
            process.BeginOutputReadLine();
        }
        return process;
    }
}
