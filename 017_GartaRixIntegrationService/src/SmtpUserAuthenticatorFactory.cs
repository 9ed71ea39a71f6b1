/*
 * Supplies the SmtpServer library with user authenticators, building each one from the settings,
 * logger and data protector it was given.
 */
using GartaRix.Integration.Service.Models;
using Microsoft.AspNetCore.DataProtection;
using SmtpServer;
using SmtpServer.Authentication;

namespace GartaRix.Integration.Service;

public class SmtpUserAuthenticatorFactory : IUserAuthenticatorFactory
{
    private readonly ILogger _logger;
    private readonly IDataProtector _protector;
    private readonly Settings _settings;

    public SmtpUserAuthenticatorFactory(Settings settings, ILogger logger, IDataProtector protector)
    {
        _settings = settings;
        _logger = logger;
        _protector = protector;
    }

    public IUserAuthenticator CreateInstance(ISessionContext context)
    {
        // Each call builds a new authenticator from the same shared dependencies.
        return new SmtpUserAuthenticator(_settings, _logger, _protector);
    }
}
