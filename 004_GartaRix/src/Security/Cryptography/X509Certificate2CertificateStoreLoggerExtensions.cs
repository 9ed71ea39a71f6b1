/*
 * Defines the certificate providers' log messages as precompiled LoggerMessage delegates and
 * exposes each one through an ILogger extension method; all four use event id 0 and differ in
 * level and template.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Security.Cryptography.X509Certificates;

namespace GartaRix.Security.Cryptography
{
    public static class X509Certificate2CertificateStoreLoggerExtensions
    {
        /// <summary>
        /// The four placeholders are filled by position with store location, store name, find type
        /// and find value, giving text such as LocalMachine\My using FindByThumbprint = the value.
        /// </summary>
        private static readonly Action<ILogger, StoreLocation, string, X509FindType, string, Exception> _logSearchingCertificate =
            LoggerMessage.Define<StoreLocation, string, X509FindType, string>(LogLevel.Information, eventId: 0, formatString: "Searching certificate in {certificatStoreLocation}\\{certificateStoreName} using {certificateFindType} = {certificateFindTypeValue}");

        public static void LogSearchingCertificate(this ILogger logger, StoreLocation storeLocation, string storeName, X509FindType findType,
            string findTypeValue)
        {
            // The exception argument is null because this is an informational message.
            _logSearchingCertificate(logger, storeLocation, storeName, findType, findTypeValue, null);
        }

        private static readonly Action<ILogger, Exception> _logNoValidCertificateFound
            = LoggerMessage.Define(LogLevel.Warning, eventId: 0, "No valid certificates were found");

        public static void LogNoValidCertificateFound(this ILogger logger)
        {
            _logNoValidCertificateFound(logger, null);
        }

        private static readonly Action<ILogger, Exception> _logFoundValidCertificate
            = LoggerMessage.Define(LogLevel.Information, eventId: 0, "Found valid certificate");

        public static void LogFoundValidCertificate(this ILogger logger)
        {
            _logFoundValidCertificate(logger, null);
        }

        private static readonly Action<ILogger, Exception> _logErrorOpeningCertificateFile
            = LoggerMessage.Define(LogLevel.Error, eventId: 0, "Error opening the certificate file");

        public static void LogErrorOpeningCertificateFile(this ILogger logger, Exception ex)
        {
            // This is the only message here that carries an exception, so the logger records it
            // along with the error.
            _logErrorOpeningCertificateFile(logger, ex);
        }
    }
}
