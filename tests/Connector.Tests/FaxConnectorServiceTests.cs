/*
 * The test points the connection string in FaxConnector.exe.config, beside the test binaries, at a
 * loopback port that was free a moment earlier, then runs the connector in the foreground under
 * mono-service. It reads standard output for the start line and the first failed connection
 * attempt. The finally block kills the service, deletes its lock file and writes the original
 * config back, so later runs start from the unchanged file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace Connector.Tests
{
    /// <summary>
    /// 026's fax connector started as a service under mono-service, its database a SQL Server
    /// address of this machine where none listens.
    /// </summary>
    public class FaxConnectorServiceTests
    {
        [Fact]
        public void StartsUnderMonoServiceAndLogsThatItCannotReachSqlServer()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string configFile = Path.Combine(folder, "FaxConnector.exe.config");
            string config = File.ReadAllText(configFile);
            // Binding port 0 and stopping at once yields a port with nothing listening, so the SQL
            // connection fails; Connect Timeout=2 keeps each attempt short.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            File.WriteAllText(configFile, Regex.Replace(config, "<value>Data Source=[^<]*</value>",
                "<value>Data Source=127.0.0.1," + port + ";Initial Catalog=GartaRix;User ID=gartarix;Password=gartarix;Connect Timeout=2</value>"));

            string lockFile = Path.Combine(Path.GetTempPath(), "faxconnector-" + Guid.NewGuid().ToString("N") + ".lock");
            Process service = Process.Start(new ProcessStartInfo("mono-service",
                "--no-daemon -l:" + lockFile + " -d:" + folder + " FaxConnector.exe")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            try
            {
                string started = null, failed = null, line;
                DateTime until = DateTime.UtcNow.AddSeconds(60);
                // The minute is checked only between lines, so ReadLine can block past it; the
                // loop also ends at the first failure line or when output closes.
                while (failed == null && DateTime.UtcNow < until && (line = service.StandardOutput.ReadLine()) != null)
                {
                    if (line.Contains("FaxConnectorService - service has started")) started = line;
                    if (line.Contains("Connector connection attempt 1 failed")) failed = line;
                }
                Assert.NotNull(started);
                Assert.NotNull(failed);
                // The failure must be logged as an ERROR from ConnectorFactory, not just any line
                // mentioning the attempt.
                Assert.Contains("ERROR GartaRix.Data.ConnectorFactory", failed);
            }
            finally
            {
                service.Kill();
                service.WaitForExit(10000);
                File.Delete(lockFile);
                File.WriteAllText(configFile, config);
            }
        }
    }
}
