/*
 * Exercises the three feeders of the service's Send queue: SMTP mail to fax, the LPD print server
 * and SFTP polling, all sharing one Run fixture per test class. Run creates a self-signed
 * certificate for STARTTLS and ssh keys, then starts sshd on a free port. It then starts
 * ServiceHost with settings edited to enable all three feeders on free ports. Each test feeds a
 * job the way a real client would. WaitForFaxAsync then polls the service's SQLite Outbox table
 * for the row with the expected dial number, returning its Processor, JobFile and
 * ServiceProperties.
 */
using Xunit;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Data.Sqlite;
using MimeKit;
using Renci.SshNet;

namespace Service.Tests;

/// <summary>
/// The feeders of the Send queue through the running service: mail to fax, the LPD print
/// server and SFTP polling, each enabled in the settings and fed as its users do. The fax
/// service is out of reach, so each fax stays in the Outbox to be looked at.
/// </summary>
public class FeederTests : IClassFixture<FeederTests.Run>
{
    private readonly Run _run;

    public FeederTests(Run run)
    {
        _run = run;
    }

    [Fact]
    public async Task MailToFax_NeedsThePasswordAndAnAllowedDomain()
    {
        // Accepts any server certificate, since the service presents the self-signed one that Run
        // generated.
        using var client = new SmtpClient { ServerCertificateValidationCallback = (_, _, _, _) => true };
        await client.ConnectAsync("127.0.0.1", _run.SmtpPort, SecureSocketOptions.StartTls);

        // Sending before authenticating is refused, and so is the wrong password. Only after the
        // right login does the domain check below apply.
        await Assert.ThrowsAsync<ServiceNotAuthenticatedException>(() => client.SendAsync(Mail("5550801@fax.localhost")));
        await Assert.ThrowsAsync<AuthenticationException>(() => client.AuthenticateAsync(Run.SmtpUser, "wrong-pass"));

        await client.AuthenticateAsync(Run.SmtpUser, Run.SmtpPassword);
        // A recipient outside the allowed domain is refused with MailboxNameNotAllowed. The same
        // local part at fax.localhost is then accepted.
        var foreign = await Assert.ThrowsAsync<SmtpCommandException>(() => client.SendAsync(Mail("5550801@other.example")));
        Assert.Equal(SmtpStatusCode.MailboxNameNotAllowed, foreign.StatusCode);
        await client.SendAsync(Mail("5550801@fax.localhost"));
        await client.DisconnectAsync(true);

        // The recipient's local part becomes the Outbox dial number.
        var (processor, jobFile, serviceProperties) = await _run.WaitForFaxAsync("5550801");
        Assert.Equal("Eml", processor);
        Assert.EndsWith(".eml", jobFile);
        Assert.Contains("ann@example.test", serviceProperties); // the reply goes to the sender
    }

    [Fact]
    public async Task LpdPrintToFax()
    {
        // an lpr client (RFC 1179): receive job on the printer, control file, then data file
        var data = JobIntakeTests.Pdf("<tofaxnum:5550901> printed");
        // Control file lines per RFC 1179: H gives the host, P the user, l prints the named data
        // file, and N gives the source file name.
        var control = Encoding.ASCII.GetBytes("Htesthost\nPann\nldfA001testhost\nNletter.pdf\n");
        using (var client = new TcpClient("127.0.0.1", _run.LpdPort))
        {
            var stream = client.GetStream();
            // After each command and each file the server must answer with one zero byte. Any
            // other byte, or a closed stream, fails the test.
            async Task SendAsync(byte[] bytes)
            {
                await stream.WriteAsync(bytes);
                var ack = new byte[1];
                Assert.Equal(1, await stream.ReadAsync(ack));
                Assert.Equal(0, ack[0]);
            }
            // Command 2, receive a job, for the queue named fax.
            await SendAsync(Encoding.ASCII.GetBytes("\x02" + "fax\n"));
            // Subcommand 2 announces the control file: its byte length, then its name.
            await SendAsync(Encoding.ASCII.GetBytes($"\x02{control.Length} cfA001testhost\n"));
            // The control file bytes, followed by the zero byte that ends every transferred file.
            await SendAsync([.. control, 0]);
            // Subcommand 3 announces the data file in the same way.
            await SendAsync(Encoding.ASCII.GetBytes($"\x03{data.Length} dfA001testhost\n"));
            await SendAsync([.. data, 0]);
        }

        var (processor, jobFile, _) = await _run.WaitForFaxAsync("5550901");
        Assert.Equal("Pdf", processor);
        // The job file keeps the data file's name with a .spl extension.
        Assert.EndsWith("dfA001testhost.spl", jobFile);
    }

    [Fact]
    public async Task LpdServesAClientWhileAnotherIsIdle()
    {
        // a client that connected and has sent nothing yet does not hold up the next one
        using var idle = new TcpClient("127.0.0.1", _run.LpdPort);
        using var client = new TcpClient("127.0.0.1", _run.LpdPort);
        var stream = client.GetStream();
        await stream.WriteAsync(Encoding.ASCII.GetBytes("\x02" + "fax\n"));
        var ack = new byte[1];
        // Bounds the read to 5 seconds. A server that waits on the idle client makes WaitAsync
        // throw, failing the test.
        Assert.Equal(1, await stream.ReadAsync(ack).AsTask().WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.Equal(0, ack[0]);
    }

    [Fact]
    public async Task SftpFileToFax()
    {
        // Logs in as the current user with the client key that sshd's AuthorizedKeysFile trusts.
        using (var sftp = new SftpClient("127.0.0.1", _run.SftpPort, Environment.UserName, new PrivateKeyFile(_run.ClientKey)))
        {
            sftp.Connect();
            // In an ordinary string literal the braces are literal, so the PDF's text carries the
            // fax directive with the number.
            sftp.UploadFile(new MemoryStream(JobIntakeTests.Pdf("{{fax 5551001}} by sftp")), _run.SftpFolder + "/upload.pdf");
        }

        var (processor, jobFile, _) = await _run.WaitForFaxAsync("5551001");
        Assert.Equal("Pdf", processor);
        Assert.EndsWith("upload.pdf", jobFile);
        // The uploaded file must have been removed from the SFTP folder once it was fetched.
        Assert.Empty(Directory.GetFiles(_run.SftpFolder));
    }

    private static MimeMessage Mail(string to)
    {
        var body = new BodyBuilder { TextBody = "please fax" };
        body.Attachments.Add("letter.pdf", JobIntakeTests.Pdf("letter"), new ContentType("application", "pdf"));
        var message = new MimeMessage { Subject = "letter", Body = body.ToMessageBody() };
        message.From.Add(MailboxAddress.Parse("ann@example.test"));
        message.To.Add(MailboxAddress.Parse(to));
        return message;
    }

    /// <summary>
    /// The service with SMTP (STARTTLS from a PFX of its own), LPD and SFTP enabled on free ports, and
    /// an SFTP server (Debian's sshd, on its own host key, taking the test's key for this user).
    /// </summary>
    public sealed class Run : IDisposable
    {
        public const string SmtpUser = "fax";
        public const string SmtpPassword = "mail-pass";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "feeder-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Process _sshd;

        public Run()
        {
            SftpFolder = Path.Combine(_folder, "outbox");
            Directory.CreateDirectory(SftpFolder);

            // The certificate is valid from a day before to a day after now. It is exported with
            // the password that the settings below pass to the service.
            var pfx = Path.Combine(_folder, "smtp.pfx");
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
                File.WriteAllBytes(pfx, certificate.Export(X509ContentType.Pfx, "pfx-pass"));
            }

            // sshd starts before the service so that SFTP polling has a server to reach. If
            // ServiceHost throws, Dispose never runs, so the catch kills sshd itself.
            _sshd = StartSshd();
            try
            {
                Service = new ServiceHost(settings =>
                {
                    var values = settings["Settings"]!;
                    var smtp = values["SmtpServer"]!;
                    smtp["Enabled"] = true;
                    smtp["User"] = SmtpUser;
                    smtp["Password"] = SmtpPassword;
                    // A one-element array holding the single SMTP port.
                    smtp["Ports"] = new JsonArray(SmtpPort);
                    smtp["CertificatePath"] = pfx;
                    smtp["CertificatePassword"] = "pfx-pass";
                    // Only the PrintServices entry whose Type is Lpd is enabled and given the free
                    // port.
                    foreach (var service in values["PrintServices"]!.AsArray())
                    {
                        if ((string)service!["Type"]! == "Lpd")
                        {
                            service["Enabled"] = true;
                            service["Port"] = LpdPort;
                        }
                    }
                    var sftp = values["Sftp"]!;
                    sftp["Enabled"] = true;
                    sftp["Host"] = "127.0.0.1";
                    sftp["Port"] = SftpPort;
                    sftp["Path"] = SftpFolder;
                    sftp["User"] = Environment.UserName;
                    sftp["CertificatePath"] = ClientKey;
                }, null);
            }
            catch
            {
                _sshd.Kill();
                throw;
            }
        }

        public ServiceHost Service { get; }

        /// <summary>
        /// Property initializers run before the constructor body, so StartSshd and the settings
        /// lambda already see these ports.
        /// </summary>
        public int SmtpPort { get; } = ServiceHost.FreePort();

        public int LpdPort { get; } = ServiceHost.FreePort();

        public int SftpPort { get; } = ServiceHost.FreePort();

        public string SftpFolder { get; }

        public string ClientKey => Path.Combine(_folder, "client_key");

        /// <summary>
        /// Processor, JobFile and ServiceProperties of the Outbox row for the number, once there is one.
        /// </summary>
        public async Task<(string Processor, string JobFile, string ServiceProperties)> WaitForFaxAsync(string dialNumber)
        {
            // SFTP polls every 15 seconds
            for (var i = 0; i < 120; i++)
            {
                // Opens a new connection on every try, so each poll reads what the service has
                // committed since the last one.
                using (var db = new SqliteConnection("Data Source=" + Path.Combine(Service.Folder, "eris.db")))
                {
                    db.Open();
                    using var command = db.CreateCommand();
                    command.CommandText = "SELECT Processor, JobFile, ServiceProperties FROM Outbox WHERE DialNumber = $dialNumber";
                    command.Parameters.AddWithValue("$dialNumber", dialNumber);
                    using var reader = command.ExecuteReader();
                    // The first matching row is returned. ServiceProperties may be NULL in the
                    // table and comes back as null.
                    if (reader.Read())
                        return (reader.GetString(0), reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetString(2));
                }
                await Task.Delay(500);
            }
            // After 120 tries 500 ms apart, about a minute, the service log is put into the
            // exception to show why no row appeared.
            throw new TimeoutException($"no fax to {dialNumber}:\n{Service.Log}");
        }

        private Process StartSshd()
        {
            Keygen("host_key");
            Keygen("client_key");
            var config = Path.Combine(_folder, "sshd_config");
            // The raw string literal strips the common indentation. StrictModes is off because the
            // keys sit in a temp folder, and only the client's public key is accepted, with no
            // password or keyboard login. SFTP runs in-process through internal-sftp.
            File.WriteAllText(config, $"""
                Port {SftpPort}
                ListenAddress 127.0.0.1
                HostKey {Path.Combine(_folder, "host_key")}
                AuthorizedKeysFile {ClientKey}.pub
                StrictModes no
                PasswordAuthentication no
                KbdInteractiveAuthentication no
                UsePAM no
                PidFile {Path.Combine(_folder, "sshd.pid")}
                Subsystem sftp internal-sftp

                """);
            // sshd run by root wants its privilege separation folder, which the system service makes
            if (Environment.UserName == "root")
                Directory.CreateDirectory("/run/sshd");
            // -D keeps sshd in the foreground so the Process object can kill it. -e sends its log
            // to stderr.
            var sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", ["-D", "-e", "-f", config])
            {
                RedirectStandardError = true,
                UseShellExecute = false
            })!;
            // The empty handler with BeginErrorReadLine keeps reading the redirected stderr, so
            // sshd never blocks on a full pipe.
            sshd.ErrorDataReceived += (_, _) => { };
            sshd.BeginErrorReadLine();
            // Probes the port up to 50 times, 100 ms apart, about 5 seconds in all, and stops
            // early if sshd has exited.
            for (var i = 0; i < 50 && !sshd.HasExited; i++)
            {
                try
                {
                    using var probe = new TcpClient("127.0.0.1", SftpPort);
                    return sshd;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("sshd did not start");
        }

        private void Keygen(string name)
        {
            // Writes an ed25519 key pair with an empty passphrase: the private key under name and
            // the public key as name.pub.
            using var keygen = Process.Start("ssh-keygen", ["-q", "-t", "ed25519", "-N", "", "-f", Path.Combine(_folder, name)]);
            keygen.WaitForExit();
        }

        public void Dispose()
        {
            // The service stops first, then sshd is killed and awaited before the folder holding
            // its keys and config is deleted.
            Service.Dispose();
            _sshd.Kill();
            _sshd.WaitForExit();
            _sshd.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
