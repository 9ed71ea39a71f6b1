using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;

namespace GartaRix.Serialization
{
    public static class SerializationBuilderExtensions
    {
        /// <summary>
        /// Adds SystemTextJson support serialization.
        /// </summary>
        /// <param name="builder">An <see cref="SerializationBuilder"/> for building services.</param>
        /// <param name="options">An <see cref="JsonSerializerOptions"/> to used configure accordingly the behavior of the serialization.</param>
        /// <returns>An <see cref="SerializationBuilder"/> that can be used to build up services.</returns>
        public static SerializationBuilder AddSystemTextJson(this SerializationBuilder builder, JsonSerializerOptions options = null)
        {
            // Registers a single unnamed serializer instance; when options is null the serializer
            // falls back to its own defaults.
            builder.AddJsonSerializer(new SystemTextJsonSerializer(options));
            // The writer factory is registered as a singleton, so calling both overloads adds it
            // more than once.
            builder.Services.AddSingleton<IJsonWriterFactory, SystemTextJsonWriterFactory>();
            return builder;
        }

        /// <summary>
        /// Adds SystemTextJson support serialization.
        /// </summary>
        /// <param name="builder">An <see cref="SerializationBuilder"/> for building services.</param>
        /// <param name="name">The name of the serializer.</param>
        /// <param name="options">An <see cref="JsonSerializerOptions"/> to used configure accordingly the behavior of the serialization.</param>
        /// <returns>An <see cref="SerializationBuilder"/> that can be used to build up services.</returns>
        public static SerializationBuilder AddSystemTextJson(this SerializationBuilder builder, string name, JsonSerializerOptions options = null)
        {
            // Same setup as the unnamed overload, but the serializer is registered under the given
            // name so several configured serializers can sit side by side.
            builder.AddJsonSerializer<SystemTextJsonSerializer>(name, new SystemTextJsonSerializer(options));
            builder.Services.AddSingleton<IJsonWriterFactory, SystemTextJsonWriterFactory>();
            return builder;
        }
    }
}
