/*
 * Polls an SFTP directory and moves each file found there into the local folder of the Send queue.
 * StartAsync builds the client once, using a private key file when a certificate path is set and
 * the unprotected password otherwise. ExecuteAsync then loops every 15 seconds: it connects when
 * needed, downloads each regular file, writes it under a local name and only then deletes it on
 * the server.
 */
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;
using Renci.SshNet;

namespace GartaRix.Integration.Service;

public class SftpService : BackgroundService
{
    const int SftpDelay = 15000;

    private readonly ILogger<SftpService> _logger;
    private readonly Settings _settings;
    private readonly Queue _sendQueue;
    private readonly IDataProtector _protector;

    private SftpClient _client;

    public SftpService(ILogger<SftpService> logger,
        IOptionsMonitor<Settings> settings, IDataProtectionProvider provider)
    {
        _logger = logger;
        // Settings are read once here, so changes made after construction are not seen by this
        // service.
        _settings = settings.CurrentValue;
        _protector = provider.CreateProtector("Eris.Service");
        _sendQueue = _settings.Queues.FirstOrDefault(x => x.Type == QueueType.Send);
    }

    public override Task StartAsync(CancellationToken cancellationToken)
    {
        // A configured port of 0 falls back to the SSH default of 22.
        var port = _settings.Sftp.Port == 0 ? 22 : _settings.Sftp.Port;

        _logger.LogInformation($"sftp service is starting: {_settings.Sftp.Host}, port: {port}");

        if (!string.IsNullOrEmpty(_settings.Sftp.CertificatePath))
        {
            var certificate = new PrivateKeyFile(_settings.Sftp.CertificatePath);

            _client = new SftpClient(_settings.Sftp.Host, port, _settings.Sftp.User, certificate);
        }
        else
        {
            _client = new SftpClient(_settings.Sftp.Host, port, _settings.Sftp.User,
                _protector.TryUnprotect(_settings.Sftp.Password));
        }

        return base.StartAsync(cancellationToken);
    }

    protected override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        cancellationToken.Register(() => _logger.LogInformation("sftp service is stopping"));

        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // The delay comes before the work, so the first poll runs 15 seconds after start.
                // Cancellation ends the delay with an exception, which the catch below does not
                // log.
                await Task.Delay(SftpDelay, cancellationToken);

                // A dropped connection is reopened on the next cycle instead of ending the loop.
                if (!_client.IsConnected)
                {
                    _logger.LogInformation("connecting to sftp server");
                    await _client.ConnectAsync(cancellationToken);
                }

                var files = _client.ListDirectory(_settings.Sftp.Path);

                foreach (var file in files)
                {
                    if (file.IsDirectory) continue;

                    _logger.LogInformation("downloading file: " + file.FullName);

                    using var ms = new MemoryStream();

                    _client.DownloadFile(file.FullName, ms);

                    var outputPath = Tools.UniqueFile(Path.Combine(_sendQueue.Path, file.Name));

                    await File.WriteAllBytesAsync(outputPath, ms.ToArray(), cancellationToken);

                    // The remote file is deleted only after the local write succeeds. If the write
                    // throws, the file stays on the server and is fetched again on a later cycle.
                    await _client.DeleteFileAsync(file.FullName, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                if (!cancellationToken.IsCancellationRequested)
                    _logger.LogError("sftp service: " + ex.Message);
            }
        }

        // The loop only exits on cancellation, so the client disconnects once at shutdown.
        _client.Disconnect();
    }

    public override Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("sftp service stop requested");

        var task = base.StopAsync(cancellationToken);

        return task;
    }
}
