/*
 * Registers the system-backed process and process factory. TryAddSingleton leaves any earlier
 * registration of these interfaces in place.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GartaRix.Diagnostics
{
    public static class IServiceCollectionExtensions
    {
        public static IServiceCollection AddSystemProcess(this IServiceCollection services)
        {
            services.TryAddSingleton<IProcess, SystemProcess>();
            services.TryAddSingleton<IProcessFactory, SystemProcessFactory>();

            return services;
        }
    }
}
