/*
 * Finds a certificate in an operating-system certificate store using the configured store,
 * location and search criteria, and returns the first match or null. Failures are logged rather
 * than thrown, so callers must check for null.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Security.Cryptography
{
    public class X509Certificate2CertificateStoreProvider : IX509Certificate2Provider
    {
        private readonly IOptions<X509Certificate2CertificateStoreProviderSettings> _options;
        private readonly ILogger<X509Certificate2CertificateStoreProvider> _logger;
        
        public X509Certificate2CertificateStoreProvider(IOptions<X509Certificate2CertificateStoreProviderSettings> options, ILogger<X509Certificate2CertificateStoreProvider> logger)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public ValueTask<X509Certificate2> GetCertificateAsync(CancellationToken cancellationToken = default)
        {
            // Completes synchronously: the search runs on the calling thread and the token is
            // ignored.
            return new ValueTask<X509Certificate2>(GetCertificate());
        }

        public X509Certificate2 GetCertificate()
        {
            try
            {
                var store =
                    new X509Store(_options.Value.StoreName, _options.Value.StoreLocation);

                _logger.LogSearchingCertificate(_options.Value.StoreLocation, _options.Value.StoreName,
                    _options.Value.CertificateFindType,
                    _options.Value.CertificateFindTypeValue);

                store.Open(OpenFlags.ReadOnly);
                // With CertificateValidOnly set, as it is by default, only certificates that pass
                // validation are returned.
                var certificates = store.Certificates.Find(_options.Value.CertificateFindType,
                    _options.Value.CertificateFindTypeValue, _options.Value.CertificateValidOnly);
                store.Close();
                
                if(certificates.Count == 0)
                {
                    _logger.LogNoValidCertificateFound();
                    // Finding no match is not an error: a warning is logged and null is returned.
                    return null;
                }

                _logger.LogFoundValidCertificate();
                // When several certificates match, the first in the collection is returned.
                return certificates[0];
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing store or a bad find value, is logged and turned
                // into null.
                _logger.LogErrorOpeningCertificateFile(ex);
                return null;
            }
        }
    }
}
