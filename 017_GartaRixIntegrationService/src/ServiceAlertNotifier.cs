/*
 * Stores a service alert in the repository and, when the alert settings allow, also mails it.
 * CreateAlertAsync inserts the alert first and then mails it only if alerts are enabled, the alert
 * type reaches the configured level and an email address is set. CreateAlert wraps it for
 * synchronous callers.
 */
using GartaRix.Data;
using GartaRix.Integration.Service.Models;
using Microsoft.AspNetCore.DataProtection;

namespace GartaRix.Integration.Service;

public class ServiceAlertNotifier
{
    private readonly ILogger _logger;
    private readonly IAsyncRepository<ServiceAlert> _alerts;
    private readonly IDataProtector _protector;
    private readonly Settings _settings;

    public ServiceAlertNotifier(ILogger logger,
        IAsyncRepository<ServiceAlert> alerts,
        IDataProtector protector,
        Settings settings)
    {
        _logger = logger;
        _alerts = alerts;
        _settings = settings;
        _protector = protector;
    }

    public async Task CreateAlertAsync(ServiceAlertType alertType, string message, int serviceId, Exception exception = null)
    {
        try
        {
            var alert = new ServiceAlert
            {
                Type = alertType,
                Message = message,
                Unread = true,
                ServiceId = serviceId,
                CreatedOn = DateTime.UtcNow
            };

            await _alerts.InsertAsync(alert);

            // The level check compares enum values as integers, so a type whose number is below
            // the configured Level is stored but not mailed.
            if (_settings.Alerts.Enabled && (int)alertType >= (int)_settings.Alerts.Level &&
                !string.IsNullOrEmpty(_settings.Alerts.EmailAddress))
            {
                var notifier = new MailDocument(_logger, _settings, _protector);

                await notifier.MailAlertAsync(alertType, message, exception);
            }
        }
        catch (Exception ex)
        {
            // A failure in either the insert or the mail step is logged and swallowed, so callers
            // get no exception from here.
            _logger.LogError("service alert notifier: " + ex.Message);
        }
    }

    public void CreateAlert(ServiceAlertType type, string message, int serviceId, Exception exception = null)
    {
        // Runs the async version on the thread pool and blocks the caller until it finishes.
        Task.Run(async () => await CreateAlertAsync(type, message, serviceId, exception)).GetAwaiter().GetResult();
    }
}
