using GartaRix.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Runtime.Serialization;

namespace GartaRix.Serialization
{
    // <summary>
    // Serialization builder.
    // </summary>
    public class SerializationBuilder
    {
        // <summary>
        // The named json serializers.
        // </summary>
        private KeyedServiceCollection<string, IJsonSerializer> _namedJsonSerializers;

        // <summary>
        // The named binary serializers.
        // </summary>
        private KeyedServiceCollection<string, IBinarySerializer> _namedBinarySerializers;

        // <summary>
        // The named xml serializers.
        // </summary>
        private KeyedServiceCollection<string, IXmlSerializer> _namedXmlSerializers;

        // <summary>
        // Gets the services.
        // </summary>
        public IServiceCollection Services { get; }

        // <summary>
        // Adds a binary serializer if none is registered yet.
        // </summary>
        // <typeparam name="TSerializer">
        // The binary serializer type.
        // </typeparam>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddBinarySerializer<TSerializer>() where TSerializer : class, IBinarySerializer
        {
            // TryAdd keeps the first registration, so a later AddBinarySerializer call is ignored
            // once a default exists.
            Services.TryAddSingleton<IBinarySerializer, TSerializer>();
            return this;
        }

        // <summary>
        // Adds a binary serializer instance if none is registered yet.
        // </summary>
        // <param name="serializer">
        // The binary serializer.
        // </param>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddBinarySerializer(IBinarySerializer serializer)
        {
            // Registers under the runtime-independent generic parameter type IBinarySerializer
            // because the parameter is typed as that interface; also ignored if one is already
            // registered.
            Services.TryAddSingleton(serializer);
            return this;
        }

        // <summary>
        // Adds a binary serializer using a named reference.
        // </summary>
        // <typeparam name="TSerializer">
        // The binary serializer type.
        // </typeparam>
        // <param name="name">
        // The binary serializer name.
        // </param>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddBinarySerializer<TSerializer>(string name) where TSerializer : class, IBinarySerializer
        {
            // Named registrations go to the keyed collection and do not affect the default
            // IBinarySerializer.
            _namedBinarySerializers.AddSingleton<TSerializer>(name);
            return this;
        }

        // <summary>
        // Adds a binary serializer instance using a named reference.
        // </summary>
        // <typeparam name="TSerializer">
        // The binary serializer type.
        // </typeparam>
        // <param name="name">
        // The binary serializer name.
        // </param>
        // <param name="serializer">
        // The binary serializer.
        // </param>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddBinarySerializer<TSerializer>(string name, TSerializer serializer) where TSerializer : class, IBinarySerializer
        {
            // The given instance is reused for every lookup of this name.
            _namedBinarySerializers.AddSingleton<TSerializer>(name, serializer);
            return this;
        }

        // <summary>
        // Adds a JSON serializer.
        // </summary>
        // <typeparam name="TSerializer">
        // The JSON serializer type.
        // </typeparam>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddJsonSerializer<TSerializer>() where TSerializer : class, IJsonSerializer
        {
            // Unlike the binary variant this always adds, so repeated calls stack registrations
            // and the last one becomes the default.
            Services.AddSingleton<IJsonSerializer, TSerializer>();
            return this;
        }

        // <summary>
        // Adds a JSON serializer using a named reference.
        // </summary>
        // <typeparam name="TSerializer">
        // The JSON serializer type.
        // </typeparam>
        // <param name="name">
        // The JSON serializer name.
        // </param>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddJsonSerializer<TSerializer>(string name) where TSerializer : class, IJsonSerializer
        {
            _namedJsonSerializers.AddSingleton<TSerializer>(name);
            return this;
        }

        // <summary>
        // Adds a JSON serializer instance.
        // </summary>
        // <param name="serializer">
        // The JSON serializer.
        // </param>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddJsonSerializer(IJsonSerializer serializer)
        {
            // Registered as IJsonSerializer because of the parameter's static type; adds rather
            // than replaces.
            Services.AddSingleton(serializer);
            return this;
        }

        // <summary>
        // Adds a JSON serializer instance using a named reference.
        // </summary>
        // <typeparam name="TSerializer">
        // The JSON serializer type.
        // </typeparam>
        // <param name="name">
        // The JSON serializer name.
        // </param>
        // <param name="serializer">
        // The JSON serializer.
        // </param>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddJsonSerializer<TSerializer>(string name, TSerializer serializer) where TSerializer : class, IJsonSerializer
        {
            _namedJsonSerializers.AddSingleton<TSerializer>(name, serializer);
            return this;
        }

        // <summary>
        // Adds a XML serializer.
        // </summary>
        // <typeparam name="TSerializer">
        // The XML serializer type.
        // </typeparam>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddXmlSerializer<TSerializer>() where TSerializer : class, IXmlSerializer
        {
            // Adds rather than replaces; the last XML registration becomes the one resolved as the
            // default.
            Services.AddSingleton<IXmlSerializer, TSerializer>();
            return this;
        }

        // <summary>
        // Adds a XML serializer using a named reference.
        // </summary>
        // <typeparam name="TSerializer">
        // The XML serializer type.
        // </typeparam>
        // <param name="name">
        // The XML serializer name.
        // </param>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddXmlSerializer<TSerializer>(string name) where TSerializer : class, IXmlSerializer
        {
            _namedXmlSerializers.AddSingleton<TSerializer>(name);
            return this;
        }

        // <summary>
        // Adds a XML serializer instance.
        // </summary>
        // <param name="serializer">
        // The XML serializer.
        // </param>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddXmlSerializer(IXmlSerializer serializer)
        {
            Services.AddSingleton(serializer);
            return this;
        }

        // <summary>
        // Adds a XML serializer instance using a named reference.
        // </summary>
        // <typeparam name="TSerializer">
        // The XML serializer type.
        // </typeparam>
        // <param name="name">
        // The XML serializer name.
        // </param>
        // <param name="serializer">
        // The XML serializer.
        // </param>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddXmlSerializer<TSerializer>(string name, TSerializer serializer) where TSerializer : class, IXmlSerializer
        {
            _namedXmlSerializers.AddSingleton<TSerializer>(name, serializer);
            return this;
        }

        // <summary>
        // Adds a XML serializer that uses System.Runtime.Serialization.DataContractSerializer.
        // </summary>
        // <param name="settings">
        // The DataContractSerializer settings. If null uses default serializer settings.
        // </param>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddDataContractSerializer(DataContractSerializerSettings settings = null)
        {
            // Both branches register an instance, so the serializer and its settings are fixed at
            // configuration time.
            return settings != null ? AddXmlSerializer(new DataContractSerializer(settings)) : AddXmlSerializer(new DataContractSerializer());
        }

        // <summary>
        // Adds a XML serializer that uses System.Xml.Serialization.XmlSerializer.
        // </summary>
        // <returns>
        // The serialization builder.
        // </returns>
        public SerializationBuilder AddSystemXmlSerializer()
        {
            // Registers this library's XmlSerializer, not System.Xml.Serialization.XmlSerializer;
            // the container builds it using the optional-factory constructor.
            return AddXmlSerializer<XmlSerializer>();
        }

        // <summary>
        // Initialize a new instance of the serialization builder.
        // </summary>
        // <param name="serviceCollection">
        // The service collection.
        // </param>
        public SerializationBuilder(IServiceCollection serviceCollection)
        {
            // The factories are registered with plain AddSingleton, so constructing more than one
            // builder on the same collection adds them again.
            Services = serviceCollection;
            serviceCollection
                .AddSingleton<IJsonSerializerFactory, JsonSerializerFactory>()
                .AddSingleton<IBinarySerializerFactory, BinarySerializerFactory>();

            // Each keyed collection is created here so the named Add methods above have a target;
            // no XML factory is registered, so named XML serializers are only reachable through
            // the keyed provider.
            _namedJsonSerializers = serviceCollection.AddKeyedServices<string, IJsonSerializer>();
            _namedBinarySerializers = serviceCollection.AddKeyedServices<string, IBinarySerializer>();
            _namedXmlSerializers = serviceCollection.AddKeyedServices<string, IXmlSerializer>();
        }
    }
}
