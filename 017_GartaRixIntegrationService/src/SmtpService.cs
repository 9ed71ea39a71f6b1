/*
 * Runs an SMTP server as a hosted background service. The constructor reads the settings once and
 * adds one endpoint per configured port. Each endpoint gets the same certificate, if one loads. It
 * registers a message store and a user authenticator in the server's service provider.
 * ExecuteAsync then starts the server, and StopAsync shuts it down before the base stop logic
 * runs.
 */
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;
using SmtpServer;
using SmtpServer.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using ServiceProvider = SmtpServer.ComponentModel.ServiceProvider;

namespace GartaRix.Integration.Service;

public class SmtpService : BackgroundService
{
    private readonly ILogger<SmtpService> _logger;
    private readonly Settings _settings;
    private readonly SmtpServer.SmtpServer _smtpServer;
    private readonly IDataProtector _protector;

    public SmtpService(
        ILogger<SmtpService> logger,
        IOptionsMonitor<Settings> settings,
        IDataProtectionProvider provider)
    {
        _logger = logger;
        // CurrentValue is read only once here, so later changes to the settings do not reach this
        // running server.
        _settings = settings.CurrentValue;
        // The purpose string scopes the protector, so the certificate password and the credentials
        // must have been protected under this same purpose to be read back.
        _protector = provider.CreateProtector("Eris.Service");
        var builder = new SmtpServerOptionsBuilder()
            .ServerName(_settings.SmtpServer.Host);
        X509Certificate2 cert = null;
        if (!string.IsNullOrEmpty(_settings.SmtpServer.CertificatePath))
        {
            try
            {
                var pwd = _protector.TryUnprotect(_settings.SmtpServer.CertificatePassword);
                cert = new X509Certificate2(_settings.SmtpServer.CertificatePath, pwd,
                    X509KeyStorageFlags.PersistKeySet);
            }
            catch (Exception ex)
            {
                _logger.LogError("can't load certificate " + _settings.SmtpServer.CertificatePath
                    + ", error: " + ex.Message);
            }
        }
        foreach (var port in _settings.SmtpServer.Ports)
        {
            builder.Endpoint(builder =>
            {
                // Only port 25 allows authentication over a connection that is not encrypted.
                if (port == 25)
                    builder.AllowUnsecureAuthentication(true);
                // Clients must authenticate when credentials are configured or relay mode is on.
                builder.AuthenticationRequired(_settings.SmtpServer.HasCredentials || _settings.SmtpServer.RelayServer);
                builder.Port(port);
                if (cert != null)
                    builder.Certificate(cert);
            });
        }
        var serviceProvider = new ServiceProvider();
        // Both objects share the settings and logger that were captured at construction.
        serviceProvider.Add(new SmtpMessageStore(_settings, _logger));
        serviceProvider.Add(new SmtpUserAuthenticator(_settings, _logger, _protector));
        _smtpServer = new SmtpServer.SmtpServer(
            builder.Build(),
            serviceProvider);
    }

    protected override Task ExecuteAsync(CancellationToken cancellationToken)
    {
        var ports = string.Join(", ", _settings.SmtpServer.Ports);
        _logger.LogInformation("smtp service is starting: " + _settings.SmtpServer.Host + ", ports: " + ports);
        cancellationToken.Register(() => _logger.LogInformation("smtp service is stopping"));
        // The returned task runs until the server stops; cancelling the token stops it.
        return _smtpServer.StartAsync(cancellationToken);
    }

    public override Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("smtp service stop requested");
        // The server is shut down before base.StopAsync, which then waits for ExecuteAsync to
        // finish.
        _smtpServer.Shutdown();
        return base.StopAsync(cancellationToken);
    }
}
