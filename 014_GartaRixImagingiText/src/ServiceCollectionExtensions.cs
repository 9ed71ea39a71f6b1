/*
 * Registers the iText-based PDF services in a dependency-injection container. Three public entry
 * points differ only in how iTextSettings is configured: defaults, a bound configuration section,
 * or a delegate. All three funnel into one private method that adds the converters, merger,
 * page-count provider, cover-page creator and page rotator as singletons. The caller supplies the
 * PDF-to-TIFF converter type as a generic argument.
 */
using System;
using GartaRix.Imaging.Pdf;
using GartaRix.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace GartaRix.Imaging.iText
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds iText converter objects to IServiceCollection
        /// </summary>
        /// <param name="serviceCollection">IServiceCollection</param>
        /// <returns>IServiceCollection</returns>
        public static IServiceCollection AddiTextConverters<TPdfToTiffConverter>(this IServiceCollection serviceCollection)
            where TPdfToTiffConverter: class, IPdfToTiffConverter
        {
            // An empty delegate still registers iTextSettings with the options system, so
            // IOptions<iTextSettings> resolves with default values.
            serviceCollection.Configure<iTextSettings>(opts => {});

            return AddConverters<TPdfToTiffConverter>(serviceCollection);
        }

        /// <summary>
        /// Adds iText converter objects to IServiceCollection
        /// </summary>
        /// <param name="serviceCollection">IServiceCollection</param>
        /// <param name="configSection">IConfigurationSection to bind to an iTextSettings object</param>
        /// <returns>IServiceCollection</returns>
        public static IServiceCollection AddiTextConverters<TPdfToTiffConverter>(this IServiceCollection serviceCollection, IConfigurationSection configSection)
            where TPdfToTiffConverter: class, IPdfToTiffConverter
        {
            // Values from the section are bound into iTextSettings when the options are first
            // read.
            serviceCollection.Configure<iTextSettings>(configSection);

            return AddConverters<TPdfToTiffConverter>(serviceCollection);
        }

        /// <summary>
        /// Adds iText converter objects to IServiceCollection
        /// </summary>
        /// <param name="serviceCollection">IServiceCollection</param>
        /// <returns>IServiceCollection</returns>
        public static IServiceCollection AddiTextConverters<TPdfToTiffConverter>(this IServiceCollection serviceCollection, Action<iTextSettings> configureSettings)
            where TPdfToTiffConverter: class, IPdfToTiffConverter
        {
            // The delegate runs against each iTextSettings instance the options system builds.
            serviceCollection.Configure<iTextSettings>(configureSettings);

            return AddConverters<TPdfToTiffConverter>(serviceCollection);
        }

        /// <summary>
        /// AddSingleton appends even when a service is already registered. Calling this twice
        /// therefore adds duplicate entries, and resolving a single service returns the last one.
        /// </summary>
        private static IServiceCollection AddConverters<TPdfToTiffConverter>(IServiceCollection serviceCollection)
            where TPdfToTiffConverter : class, IPdfToTiffConverter
        {
            serviceCollection.AddSingleton<IImageToPdfConverter, iTextImageToPdfConverter>();
            serviceCollection.AddSingleton<ITextToPdfConverter, iTextTextToPdfConverter>();
            // IPdfToTiffConverter resolves to the caller's generic type.
            serviceCollection.AddSingleton<IPdfToTiffConverter, TPdfToTiffConverter>();
            serviceCollection.AddSingleton<IPdfCoverPageCreator, iTextPdfCoverPageCreator>();
            // The cover page creator takes an IMemoryStreamFactory; pooled streams unless the caller registered one.
            serviceCollection.TryAddSingleton<IMemoryStreamFactory, RecyclableMemoryStreamFactory>();
            serviceCollection.AddSingleton<IPdfPageCountProvider, iTextPdfPageCountProvider>();
            serviceCollection.AddSingleton<IPdfMerger, iTextPdfMerger>();
            // Here the rotator is registered under IPdfPageRotator.
            serviceCollection.AddSingleton<IPdfPageRotator, PdfPageRotator>();


            return serviceCollection;
        }
    }
}
