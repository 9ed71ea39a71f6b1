/*
 * Entry point that starts fluent command registration on a service collection.
 */
using Microsoft.Extensions.DependencyInjection;

namespace GartaRix.Commands
{
    public static class ServiceCollectionExtensions
    {
        public static CommandsBuilder AddCommands(this IServiceCollection services)
        {
            return new CommandsBuilder(services);
        }
    }
}
