/*
 * Registers TimeZoneService as the one ITimeZoneService for the container. It returns the same
 * collection so that registration calls can be chained.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;

namespace GartaRix.Domain.TimeZones
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddTimeZoneServices(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<ITimeZoneService, TimeZoneService>();
            return serviceCollection;
        }
    }
}
