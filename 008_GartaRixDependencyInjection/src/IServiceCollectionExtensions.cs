/*
 * Adds service-collection extensions: one starts a keyed registration builder, and two register
 * parameterless Func delegates that produce services.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GartaRix.DependencyInjection
{
    public static class IServiceCollectionExtensions
    {
        public static KeyedServiceCollection<TKey, TService> AddKeyedServices<TKey, TService>(
            this IServiceCollection services
        )
        where TService : class
            => new KeyedServiceCollection<TKey, TService>(services);

        /// <summary>
        /// TImplementation is registered as transient, so each call of the singleton Func resolves
        /// a new instance from the provider that built it.
        /// </summary>
        public static IServiceCollection AddFactory<TService, TImplementation>(this IServiceCollection services)
        where TService : class
        where TImplementation : class, TService
            => services.AddTransient<TService, TImplementation>()
                       .AddSingleton<Func<TService>>(x => () => x.GetService<TService>());

        /// <summary>
        /// The registered type is inferred as Func&lt;TService&gt;, so the given delegate itself is
        /// the singleton.
        /// </summary>
        public static IServiceCollection AddFactory<TService>(this IServiceCollection services, Func<TService> factory)
        where TService : class
            => services.AddSingleton(x => factory);
    }
}
