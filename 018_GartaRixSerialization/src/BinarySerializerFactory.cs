using GartaRix.DependencyInjection;
using System;

namespace GartaRix.Serialization
{
    // <summary>
    // Binary serializer factory.
    // </summary>
    internal class BinarySerializerFactory : IBinarySerializerFactory
    {
        // <summary>
        // Service provider.
        // </summary>
        private readonly IServiceProvider _serviceProvider;

        // <summary>
        // Named service provider.
        // </summary>
        private readonly KeyedServiceProvider<string, IBinarySerializer> _namedServiceProvider;

        // <summary>
        // Initializes a new instance of the <see cref="BinarySerializerFactory"/> class.
        // </summary>
        // <param name="serviceProvider">
        // The service provider.
        // </param>
        // <param name="namedServiceProvider">
        // The named service provider.
        // </param>
        public BinarySerializerFactory(IServiceProvider serviceProvider, KeyedServiceProvider<string, IBinarySerializer> namedServiceProvider)
        {
            // Both dependencies are required; a null here fails at construction rather than on the
            // first CreateSerializer call.
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _namedServiceProvider = namedServiceProvider ?? throw new ArgumentNullException(nameof(namedServiceProvider));
        }

        // <summary>
        // Create a binary serializer.
        // </summary>
        // <returns>
        // The binary serializer.
        // </returns>
        public IBinarySerializer CreateSerializer()
        {
            // Resolves the unnamed registration; the "as" cast yields null rather than throwing
            // when no IBinarySerializer is registered. With several registrations the container
            // returns the last one added.
            return _serviceProvider.GetService(typeof(IBinarySerializer)) as IBinarySerializer;
        }

        // <summary>
        // Create a binary serializer using a specific name.
        // </summary>
        // <param name="name">
        // The binary serializer name.
        // </param>
        // <returns>
        // The binary serializer.
        // </returns>
        public IBinarySerializer CreateSerializer(string name)
        {
            // Named lookup goes through the keyed provider only, so a serializer registered
            // without a name is never found here.
            return _namedServiceProvider.Invoke(name);
        }
    }
}
