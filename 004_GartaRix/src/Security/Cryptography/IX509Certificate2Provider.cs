/*
 * Contract for obtaining an X509 certificate synchronously or asynchronously.
 */
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Security.Cryptography
{
    public interface IX509Certificate2Provider
    {
        X509Certificate2 GetCertificate();

        ValueTask<X509Certificate2> GetCertificateAsync(CancellationToken cancellationToken = default);
    }
}
