using GartaRix.DependencyInjection;
using System;

namespace GartaRix.Serialization
{
    // <summary>
    // Json serializer factory.
    // </summary>
    internal class JsonSerializerFactory : IJsonSerializerFactory
    {
        // <summary>
        // Service provider.
        // </summary>
        private readonly IServiceProvider _serviceProvider;

        // <summary>
        // Named service provider.
        // </summary>
        private readonly KeyedServiceProvider<string, IJsonSerializer> _namedServiceProvider;

        // <summary>
        // Initializes a new instance of the <see cref="JsonSerializerFactory"/> class.
        // </summary>
        // <param name="serviceProvider">
        // The service provider.
        // </param>
        // <param name="namedServiceProvider">
        // The named service provider.
        // </param>
        public JsonSerializerFactory(IServiceProvider serviceProvider, KeyedServiceProvider<string, IJsonSerializer> namedServiceProvider)
        {
            // Both dependencies are required; a null fails at construction.
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _namedServiceProvider = namedServiceProvider ?? throw new ArgumentNullException(nameof(namedServiceProvider));
        }

        // <summary>
        // Create a json serializer.
        // </summary>
        // <returns>
        // The json serializer.
        // </returns>
        public IJsonSerializer CreateSerializer()
        {
            // Returns null rather than throwing when no IJsonSerializer is registered; with
            // several registrations the last one added wins.
            return _serviceProvider.GetService(typeof(IJsonSerializer)) as IJsonSerializer;
        }

        // <summary>
        // Create a json serializer using a specific name.
        // </summary>
        // <param name="name">
        // The json serializer name.
        // </param>
        // <returns>
        // The json serializer.
        // </returns>
        public IJsonSerializer CreateSerializer(string name)
        {
            // Only serializers registered by name are reachable here; unnamed registrations are
            // not consulted.
            return _namedServiceProvider.Invoke(name);
        }
    }
}
