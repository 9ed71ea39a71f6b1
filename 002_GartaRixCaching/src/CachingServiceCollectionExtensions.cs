/*
 * Registers the object-cache wrappers in dependency injection on top of an already registered
 * IMemoryCache or IDistributedCache. Each method checks only the descriptors present when it runs,
 * so the underlying cache must be registered first or it throws. Both paths add one shared metrics
 * tracker with TryAdd, which keeps a tracker the caller registered earlier. The distributed path
 * also binds ObjectCacheConfiguration, from a configuration section or a delegate, before
 * registering its cache.
 */
using GartaRix.Caching.Metrics;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;
using System.Linq;

namespace GartaRix.Caching
{
    public static class CachingServiceCollectionExtensions
    {
        public static IServiceCollection AddMemoryObjectCache(this IServiceCollection serviceCollection)
        {
            if (serviceCollection.Any(sd => sd.ServiceType == typeof(IMemoryCache)) == false)
            {
                throw new Exception($"{nameof(IMemoryCache)} need to be registered");
            }
            // TryAdd means calling both Add methods, or either one twice, still registers only one
            // tracker.
            serviceCollection.TryAddSingleton<ICacheMetricsTracker, InMemoryCacheMetricsTracker>();
            // AddSingleton is not a Try call, so repeating this method adds a second descriptor,
            // and resolution then returns the last one added.
            return serviceCollection.AddSingleton<IMemoryObjectCache, MemoryObjectCache>();
        }

        public static IServiceCollection AddDistributedObjectCache(this IServiceCollection serviceCollection, IConfigurationSection configuration)
        {
            serviceCollection.Configure<ObjectCacheConfiguration>(configuration);
            return AddDistributedObjectCacheInternal(serviceCollection);
        }

        public static IServiceCollection AddDistributedObjectCache(this IServiceCollection serviceCollection, Action<ObjectCacheConfiguration> configurationBuilder)
        {
            serviceCollection.Configure(configurationBuilder);
            return AddDistributedObjectCacheInternal(serviceCollection);
        }

        /// <summary>
        /// Shared by both public overloads after they have registered the options source.
        /// </summary>
        private static IServiceCollection AddDistributedObjectCacheInternal(IServiceCollection serviceCollection)
        {
            if (serviceCollection.Any(sd => sd.ServiceType == typeof(IDistributedCache)) == false)
            {
                throw new Exception($"{nameof(IDistributedCache)} need to be registered");
            }
            serviceCollection.TryAddSingleton<ICacheMetricsTracker, InMemoryCacheMetricsTracker>();
            return serviceCollection.AddSingleton<IDistributedObjectCache, DistributedObjectCache>();
        }
    }
}
