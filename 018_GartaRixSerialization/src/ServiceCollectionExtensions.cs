using Microsoft.Extensions.DependencyInjection;

namespace GartaRix.Serialization
{
    // <summary>
    // Service collection extensions.
    // </summary>
    public static class ServiceCollectionExtensions
    {
        // <summary>
        // Adds serialization.
        // </summary>
        // <param name="serviceCollection">
        // The service collection.
        // </param>
        // <returns>
        // The serialization builder.
        // </returns>
        public static SerializationBuilder AddSerialization(this IServiceCollection serviceCollection)
        {
            // Every call creates a new builder and re-registers the factories and keyed
            // collections.
            return new SerializationBuilder(serviceCollection);
        }
    }
}
