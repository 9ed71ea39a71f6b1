using GartaRix.Data;
using GartaRix.Integration.Service.Models;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Integration.Service
{
    /// <summary>
    /// Provides a monitor that validates database connectivity and creates alert notifications for offline status.
    /// </summary>
    public class DataMonitorService : IDataMonitorService
    {
        #region Fields

        /// <summary>
        /// Serialises checks so the online flag and disconnect time change together and each outage
        /// alerts only once.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Static fields are shared by every instance, so a new instance overwrites them and resets
        /// the online state.
        /// </summary>
        private static ILogger<DataMonitorService> _logger;
        private static IAsyncRepository<ServiceConfiguration> _config;
        private static Settings _settings;
        private static bool _online;
        private static DateTime _disconnectTime;
        private readonly ServiceAlertNotifier _alertNotifier;
        private readonly IDataProtector _protector;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Create an instance of the background monitor service.
        /// </summary>
        /// <param name="logger">Defined logger object.</param>
        /// <param name="settings">The <see cref="IOptionsMonitor{Settings}"/> instance for more up-to-date <see cref="Settings"/> populations.</param>
        /// <param name="provider">The <see cref="IDataProtectionProvider"/> used to pragmatically protect and unprotect values.</param>
        /// <param name="config">Defined <see cref="IAsyncRepository{ServiceConfiguration}"/> repository.</param>
        /// <param name="alerts">Defined <see cref="IAsyncRepository{ServiceAlert}"/> repository.</param>
        public DataMonitorService(ILogger<DataMonitorService> logger, IOptionsMonitor<Settings> settings, IDataProtectionProvider provider, IAsyncRepository<ServiceConfiguration> config, IAsyncRepository<ServiceAlert> alerts)
        {
            // The logger is also handed to the alert notifier below.
            _logger = logger;

            // most recent settings
            _settings = settings.CurrentValue;

            // data repositories
            _config = config;

            // ready state
            _online = true;

            // data protection provider
            _protector = provider.CreateProtector("Eris.Service");

            // configure alert notifier
            _alertNotifier = new ServiceAlertNotifier(_logger, alerts, _protector, _settings);
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Checks if the background service has connectivity to the database.
        /// </summary>
        /// <returns>True if there is connectivity to the database.</returns>
        public async Task<bool> IsOnlineAsync()
        {
            // WaitAsync with no timeout or token waits as long as another check holds the lock.
            await _lock.WaitAsync();
            try
            {
                // get routing config data count for connection check
                int count = 0;
                try
                {
                    // A failure leaves count at 0, so the offline branch below also runs.
                    count = await _config.CountAsync();
                }
                catch (System.Exception ex)
                {
                    // log offline if online
                    if (_online)
                    {
                        // log offline message and generate alert notification
                        string message = $"database connection: {ex.Message}";
                        _logger.LogError(message);
                        // Set only on the first failure while online, so downtime counts from the
                        // start of the outage.
                        _disconnectTime = DateTime.UtcNow;

                        // alert notifier
                        await _alertNotifier.CreateAlertAsync(ServiceAlertType.Critical, message, _settings.ServiceId);
                    }
                }

                // check if connection is lost
                if (count == 0)
                {
                    // A reachable but empty configuration table also counts as offline.
                    if (_online)
                    {
                        // log offline message
                        string message = "database connection offline";
                        // This path records no disconnect time or alert when the count is zero
                        // without an exception.
                        _logger.LogError(message);
                        _online = false;
                    }
                }
                else
                {
                    // check if no longer offline and restored
                    if (!_online)
                    {
                        // define user friendly downtime
                        TimeSpan duration = DateTime.UtcNow - _disconnectTime;
                        // Minutes are truncated from one minute up, seconds below it, e.g. 150 s
                        // gives "2m" and 45 s gives "45s".
                        string downtime = duration.TotalMinutes >= 1
                            ? $"{(int)duration.TotalMinutes}m" : $"{(int)duration.TotalSeconds}s";

                        // log restored message and generate alert notification with downtime
                        string message = $"database connection restored, downtime: {downtime}";
                        _logger.LogInformation(message);

                        // alert notifier
                        await _alertNotifier.CreateAlertAsync(ServiceAlertType.Information, message, _settings.ServiceId);
                        // Set after the alert is awaited; if alert creation throws, the state
                        // stays offline and the next check reports again.
                        _online = true;
                    }
                }
            }
            finally
            {
                // Released in finally so a thrown alert or log call cannot leave the lock held.
                _lock.Release();
            }

            // return connected state
            return _online;
        }

        #endregion Public Methods
    }
}
