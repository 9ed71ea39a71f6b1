using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using Microsoft.AspNetCore.DataProtection;
using SmtpServer;
using SmtpServer.Authentication;

namespace GartaRix.Integration.Service;

/// <summary>
/// Checks SMTP AUTH against the SMTP server settings (the password is stored protected). In relay
/// mode the sender's own mailbox credentials are accepted here and checked by its mail provider
/// when the message is relayed, so the password is kept base64 in the session's "Authorization"
/// property for SmtpMessageStore.
/// </summary>
public class SmtpUserAuthenticator : IUserAuthenticator
{
    private readonly ILogger _logger;
    private readonly IDataProtector _protector;
    private readonly Settings _settings;

    public SmtpUserAuthenticator(Settings settings, ILogger logger, IDataProtector protector)
    {
        _settings = settings;
        _logger = logger;
        _protector = protector;
    }

    public Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken cancellationToken)
    {
        var smtp = _settings.SmtpServer;
        if (smtp.RelayServer)
            context.Properties["Authorization"] = Convert.ToBase64String((password ?? string.Empty).GetBytes());

        if (smtp.HasCredentials
            && string.Equals(user, smtp.User, StringComparison.OrdinalIgnoreCase)
            && password == _protector.TryUnprotect(smtp.Password))
            return Task.FromResult(true);

        if (smtp.RelayServer)
            return Task.FromResult(true);

        _logger.LogWarning("smtp authentication failed: " + user);
        return Task.FromResult(false);
    }
}
