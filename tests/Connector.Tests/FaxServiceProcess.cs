using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;

namespace Connector.Tests
{
    /// <summary>
    /// The fax-service stand-in (stubs/FaxService) run with dotnet on free ports of 127.0.0.1, its
    /// work in a folder of its own; this process trusts its certificate.
    /// </summary>
    public sealed class FaxServiceProcess : IDisposable
    {
        private readonly Process _process;

        public FaxServiceProcess()
        {
            WorkFolder = Path.Combine(Path.GetTempPath(), "connector-tests-" + Guid.NewGuid().ToString("N"));
            string dll = typeof(FaxServiceProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(a => a.Key == "FaxService").Value;
            _process = Process.Start(new ProcessStartInfo("dotnet",
                "\"" + dll + "\" --work \"" + WorkFolder + "\" --port 0 --push-port 0 --complete-after 1")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.StartsWith("Ctrl+C"))
            {
                Match url = Regex.Match(line, @"^fax service stand-in: (\S+),");
                if (url.Success) ServiceUrl = url.Groups[1].Value;
                if (line.StartsWith("certificate: ")) CertificateFile = line.Substring(13).Trim();
            }
            // its log goes on to the end, unread
            new Thread(() => _process.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
            if (ServiceUrl == null || CertificateFile == null)
            {
                Dispose();
                throw new InvalidOperationException("the fax-service stand-in did not start");
            }
            // Mono's HttpClient checks a server certificate against Mono's own trust store, and by
            // host name only: the stand-in's certificate is trusted for this user while it runs,
            // and reached as localhost.
            using (Process sync = Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user \"" + CertificateFile + "\"") { UseShellExecute = false }))
            {
                sync.WaitForExit();
            }
            ServiceUrl = ServiceUrl.Replace("127.0.0.1", "localhost");
        }

        public string ServiceUrl { get; private set; }
        public string CertificateFile { get; private set; }
        public string WorkFolder { get; private set; }

        public string Inbox(string account)
        {
            return Path.Combine(WorkFolder, "inbox", account);
        }

        public void Dispose()
        {
            try { _process.Kill(); } catch (InvalidOperationException) { }
            _process.WaitForExit(10000);
            _process.Dispose();
            if (CertificateFile != null)
            {
                X509Certificate2 certificate = new X509Certificate2(CertificateFile);
                using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(certificate);
                }
                string trusted = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
                foreach (string file in Directory.Exists(trusted) ? Directory.GetFiles(trusted) : new string[0])
                {
                    if (new X509Certificate2(file).Thumbprint == certificate.Thumbprint) File.Delete(file);
                }
            }
            try { Directory.Delete(WorkFolder, true); } catch (IOException) { }
        }
    }
}
