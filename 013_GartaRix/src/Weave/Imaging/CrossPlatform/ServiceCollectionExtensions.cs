using GartaRix.Imaging.CrossPlatform;
using GartaRix.Imaging.Tiff;
using Microsoft.Extensions.DependencyInjection;

namespace Weave.Imaging.CrossPlatform
{
    /// <summary>
    /// Extensions for the IServiceCollection interface.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds imaging services to the service collection.
        /// </summary>
        public static IServiceCollection AddImagingCrossPlatformServices(this IServiceCollection serviceCollection)
        {
            // One shared TiffPageRotator is used for all resolutions; it keeps no per-call state,
            // only the injected page count provider.
            serviceCollection.AddSingleton<ITiffPageCountProvider, TiffPageCountProvider>();
            return serviceCollection.AddSingleton<ITiffPageRotator, TiffPageRotator>();
        }
    }
}
