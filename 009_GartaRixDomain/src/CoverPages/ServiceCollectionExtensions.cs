/*
 * Registers the cover page cache options and the service as a singleton. A missing configure
 * action becomes a no-op, so the options are still registered.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;

namespace GartaRix.Domain.CoverPages
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddCoverPageServices(this IServiceCollection serviceCollection, Action<CoverPageCacheConfiguration>? configureCache = default)
        {
            if (configureCache is null) configureCache = cfg => { };

            serviceCollection.Configure(configureCache);

            serviceCollection.AddSingleton<ICoverPageService, CoverPageService>();

            return serviceCollection;
        }
    }
}
