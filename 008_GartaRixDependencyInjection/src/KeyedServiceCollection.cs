/*
 * Builds a keyed registry over a service collection: a private dictionary maps each key to a
 * resolver, while implementation types are registered in the collection with their lifetimes. The
 * constructor registers two singleton lookup delegates and the builder itself; both delegates read
 * the dictionary at call time, so keys added later are still found. Each Add overload rejects a
 * duplicate key, registers the type with TryAdd, records the key's resolver and returns the
 * builder for chaining.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GartaRix.DependencyInjection
{
    public class KeyedServiceCollection<TKey, TService>
    where TService : class
    {
        private readonly IServiceCollection _serviceCollection;

        /// <summary>
        /// An unknown key makes the lookup delegates throw KeyNotFoundException from the indexer; a
        /// null key throws ArgumentNullException.
        /// </summary>
        private readonly IDictionary<TKey, Func<IServiceProvider, TService>> _services
            = new Dictionary<TKey, Func<IServiceProvider, TService>>();

        public KeyedServiceCollection(IServiceCollection serviceCollection)
        {
            _serviceCollection = serviceCollection ?? throw new ArgumentNullException(nameof(serviceCollection));
            // The provider passed to the singleton factory is captured and used for every later
            // resolution through this delegate.
            _serviceCollection.AddSingleton(
                (IServiceProvider sp) => new KeyedServiceProvider<TKey, TService>(key => _services[key](sp))
            );
            _serviceCollection.AddSingleton(
                (IServiceProvider sp) => new Func<TKey, TService>(key => _services[key](sp))
            );
            // Registered as its own type so the builder can be resolved; another builder for the
            // same TKey and TService adds more descriptors, and the provider returns the last one.
            _serviceCollection.AddSingleton(this);
        }

        public KeyedServiceCollection<TKey, TService> AddSingleton<TImplementation>(TKey key)
        where TImplementation : class, TService
            => Add<TImplementation>(key, ServiceLifetime.Singleton);

        public KeyedServiceCollection<TKey, TService> AddSingleton<TImplementation>(TKey key, TImplementation implementation)
        where TImplementation : class, TService
            => Add<TImplementation>(key, implementation, ServiceLifetime.Singleton);

        public KeyedServiceCollection<TKey, TService> AddSingleton<TImplementation>(TKey key, Func<IServiceProvider, TImplementation> factory)
        where TImplementation : class, TService
            => Add<TImplementation>(key, factory, ServiceLifetime.Singleton);

        public KeyedServiceCollection<TKey, TService> AddTransient<TImplementation>(TKey key)
        where TImplementation : class, TService
            => Add<TImplementation>(key, ServiceLifetime.Transient);

        public KeyedServiceCollection<TKey, TService> AddTransient<TImplementation>(TKey key, TImplementation implementation)
        where TImplementation : class, TService
            => Add<TImplementation>(key, implementation, ServiceLifetime.Transient);

        public KeyedServiceCollection<TKey, TService> AddTransient<TImplementation>(TKey key, Func<IServiceProvider, TImplementation> factory)
        where TImplementation : class, TService
            => Add<TImplementation>(key, factory, ServiceLifetime.Transient);

        public KeyedServiceCollection<TKey, TService> AddScoped<TImplementation>(TKey key)
        where TImplementation : class, TService
            => Add<TImplementation>(key, ServiceLifetime.Scoped);

        public KeyedServiceCollection<TKey, TService> AddScoped<TImplementation>(TKey key, TImplementation implementation)
        where TImplementation : class, TService
            => Add<TImplementation>(key, implementation, ServiceLifetime.Scoped);

        public KeyedServiceCollection<TKey, TService> AddScoped<TImplementation>(TKey key, Func<IServiceProvider, TImplementation> factory)
        where TImplementation : class, TService
            => Add<TImplementation>(key, factory, ServiceLifetime.Scoped);

        public KeyedServiceCollection<TKey, TService> Add<TImplementation>(TKey key, ServiceLifetime lifetime)
        where TImplementation : class, TService
        {
            // Checked before any registration, so a rejected duplicate leaves both the collection
            // and the map unchanged.
            if (_services.ContainsKey(key))
                throw new ArgumentException("Key already added", nameof(key));

            // TryAdd skips if TImplementation already has a descriptor, so keys sharing a type
            // share one registration and the first lifetime wins: AddSingleton<A>("x") then
            // AddTransient<A>("y") makes both keys return the same singleton A.
            _serviceCollection.TryAdd(
                new ServiceDescriptor(typeof(TImplementation), typeof(TImplementation), lifetime)
            );
            _services.Add(key, (IServiceProvider sp) => sp.GetRequiredService<TImplementation>());
            return this;
        }

        public KeyedServiceCollection<TKey, TService> Add<TImplementation>(TKey key, TImplementation implementation, ServiceLifetime lifetime)
        where TImplementation : class, TService
        {
            if (_services.ContainsKey(key))
                throw new ArgumentException("Key already added", nameof(key));

            // The factory returns the given instance, so the provider hands out that object
            // whatever the lifetime; if TImplementation was already registered, this descriptor is
            // skipped.
            _serviceCollection.TryAdd(
                new ServiceDescriptor(typeof(TImplementation), _ => implementation, lifetime)
            );
            // The key returns the instance directly without asking the provider.
            _services.Add(key, (IServiceProvider _) => implementation);
            return this;
        }

        public KeyedServiceCollection<TKey, TService> Add<TImplementation>(TKey key, Func<IServiceProvider, TImplementation> factory, ServiceLifetime lifetime)
        where TImplementation : class, TService
        {
            if (_services.ContainsKey(key))
                throw new ArgumentException("Key already added", nameof(key));

            _serviceCollection.TryAdd(new ServiceDescriptor(typeof(TImplementation), factory, lifetime));
            // The key resolves through the provider, so if TImplementation was registered by an
            // earlier call, that registration, not this factory, produces the object.
            _services.Add(key, (IServiceProvider sp) => sp.GetRequiredService<TImplementation>());
            return this;
        }
    }
}
