/*
 * Registers a certificate provider as the singleton IX509Certificate2Provider, optionally binding
 * its settings type from configuration or from a delegate first; also declares the settings used
 * to load a certificate from a file.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;

namespace GartaRix.Security.Cryptography
{
    public class X509Certificate2FileSystemProviderSettings
    {
        /// <summary>
        /// Path of the certificate file; a blank value makes the file provider return null.
        /// </summary>
        public string CertificatePath { get; set; }
        public string CertificatePassword { get; set; }
    }

    public static class X509Certificate2ProviderServiceCollectionExtensions
    {
        public static IServiceCollection UseCertificateProvider<TProvider>(this IServiceCollection serviceCollection)
            where TProvider : class, IX509Certificate2Provider
        {
            // TryAddSingleton keeps the first provider registered, so a second
            // UseCertificateProvider call with another type has no effect.
            serviceCollection.TryAddSingleton<IX509Certificate2Provider, TProvider>();
            return serviceCollection;
        }

        public static IServiceCollection UseCertificateProvider<TProvider, TProviderOptions>(this IServiceCollection serviceCollection, IConfiguration configuration)
            where TProvider : class, IX509Certificate2Provider
            where TProviderOptions : class
        {
            // The settings are registered before the provider, and both overloads return the same
            // collection for chaining.
            return serviceCollection.Configure<TProviderOptions>(configuration).UseCertificateProvider<TProvider>();
        }

        public static IServiceCollection UseCertificateProvider<TProvider, TProviderOptions>(this IServiceCollection serviceCollection, Action<TProviderOptions> configureOptions)
            where TProvider : class, IX509Certificate2Provider
            where TProviderOptions : class
        {
            return serviceCollection.Configure<TProviderOptions>(configureOptions).UseCertificateProvider<TProvider>();
        }
    }
}
