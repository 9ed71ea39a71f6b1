/*
 * Loads a certificate from a file whose path and password come from options, and returns null when
 * no path is set or loading fails.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Security.Cryptography
{
    public class X509Certificate2FileSystemProvider : IX509Certificate2Provider
    {
        private readonly ILogger<X509Certificate2FileSystemProvider> _logger;
        private readonly IOptions<X509Certificate2FileSystemProviderSettings> _settings;

        public X509Certificate2FileSystemProvider(IOptions<X509Certificate2FileSystemProviderSettings> settings, ILogger<X509Certificate2FileSystemProvider> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public X509Certificate2 GetCertificate()
        {
            X509Certificate2 certificate = null;

            // A null, empty or whitespace path skips loading and returns null without logging.
            if (!string.IsNullOrWhiteSpace(_settings.Value.CertificatePath))
            {
                try
                {
                    // PersistKeySet keeps the imported private key in the key store instead of
                    // deleting it when the certificate is disposed.
                    certificate = new X509Certificate2(_settings.Value.CertificatePath, _settings.Value.CertificatePassword,X509KeyStorageFlags.PersistKeySet);

                }
                catch (Exception ex)
                {
                    // The failure is logged with the path and the exception message, and null is
                    // returned.
                    _logger.LogError(ex, $"can't load certificate {_settings.Value.CertificatePath}, error: {ex.Message}");
                }
            }
            return certificate;
        }

        /// <summary>
        /// Completes synchronously and ignores the token.
        /// </summary>
        public ValueTask<X509Certificate2> GetCertificateAsync(CancellationToken cancellationToken = default) => new ValueTask<X509Certificate2>(GetCertificate());
    }
}
