/*
 * Registers the Syncfusion Excel, PowerPoint and Word converters and the Word cover page creator
 * as singletons. It also registers the library license key right away, while services are still
 * being added, not when a converter is first resolved.
 */
using System;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using GartaRix.Imaging.Pdf;
using GartaRix.IO;

using Syncfusion.Licensing;

namespace GartaRix.Syncfusion
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds Syncfusion converters to the service collection, enabling
        /// conversion of Word, Excel and PowerPoint documents.
        /// </summary>
        public static IServiceCollection AddSyncfusionConverters(this IServiceCollection serviceCollection,
            Action<SyncfusionConfiguration> optionsBuilder = null)
        {
            // A null builder becomes an empty action, so Configure always runs and the license key
            // keeps its default.
            serviceCollection
                .Configure(optionsBuilder ?? (config => { }));

            // The temporary provider sees only the registrations made so far, so option actions
            // added after this call cannot change the key. It needs ILoggerFactory to be
            // registered already, or GetRequiredService throws, and it is disposed once the key is
            // registered.
            using (var serviceProvider = serviceCollection.BuildServiceProvider())
            {
                var options = serviceProvider.GetRequiredService<IOptions<SyncfusionConfiguration>>();
                var logger = serviceProvider.GetRequiredService<ILoggerFactory>()
                    .CreateLogger("Syncfusion");

                if (logger.IsEnabled(LogLevel.Debug))
                    logger.LogDebug("Registering Syncfusion License Key");

                SyncfusionLicenseProvider.RegisterLicense(options.Value.LicenseKey);
            }

            // The cover page creator takes an IMemoryStreamFactory; pooled streams unless the caller registered one.
            serviceCollection.TryAddSingleton<IMemoryStreamFactory, RecyclableMemoryStreamFactory>();

            // AddSingleton appends, so calling this method twice adds each converter twice, and
            // resolving one service gives the last registration.
            return serviceCollection
                .AddSingleton<IExcelToPdfConverter, SyncfusionExcelToPdfConverter>()
                .AddSingleton<IPowerPointToPdfConverter, SyncfusionPowerPointToPdfConverter>()
                .AddSingleton<IWordToPdfConverter, SyncfusionWordToPdfConverter>()
                .AddSingleton<IWordCoverPageCreator, SyncfusionWordCoverPageCreator>()
                ;
        }
    }
}
