/*
 * Settings for the store provider; by default it searches the local machine store and accepts only
 * valid certificates, while StoreName and the search criteria must be set.
 */
using System.Security.Cryptography.X509Certificates;

namespace GartaRix.Security.Cryptography
{
    public class X509Certificate2CertificateStoreProviderSettings
    {
        public string StoreName { get; set; }
        public StoreLocation StoreLocation { get; set; } = StoreLocation.LocalMachine;
        public X509FindType CertificateFindType { get; set; }
        public string CertificateFindTypeValue { get; set; }
        public bool CertificateValidOnly { get; set; } = true;
        public string CertificatePassword { get; set; }
    }
}
