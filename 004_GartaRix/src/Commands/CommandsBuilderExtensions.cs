/*
 * Extension methods that register one of the two dispatchers, or that scan an assembly and
 * register every handler class it finds. Discovery matches handler interfaces by their generic
 * name and registers each match as a singleton.
 */
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace GartaRix.Commands
{
    public static class CommandsBuilderExtensions
    {
        public static CommandsBuilder AddServiceProviderCommandDispatcher(this CommandsBuilder commandsBuilder)
        {
            commandsBuilder.AddDispatcher<CachedServiceProviderCommandDispatcher>();
            return commandsBuilder;
        }

        public static CommandsBuilder AddServiceProviderBackgroundTasksExecutorCommandDispatcher(this CommandsBuilder commandsBuilder)
        {
            commandsBuilder.AddDispatcher<ServiceProviderBackgroundTasksExecutorCommandDispatcher>();
            return commandsBuilder;
        }

        public static CommandsBuilder DiscoverHandlersFromAssembly(this CommandsBuilder commandsBuilder, Assembly assembly)
        {
            // Abstract types and open generic types are skipped. Interfaces are matched only by
            // name, so an interface named ICommandHandler`1 or ICommandHandler`2 in any namespace
            // qualifies. A class implementing several handler interfaces yields one entry per
            // interface.
            var discoveredComponents = from type in assembly.GetTypes()
                                       where !type.IsAbstract && !type.ContainsGenericParameters
                                       from handlerInterface in type.GetInterfaces()
                                       where handlerInterface.Name == "ICommandHandler`1" || handlerInterface.Name == "ICommandHandler`2"
                                       select new
                                       {
                                           serviceType = handlerInterface,
                                           serviceImpl = type
                                       };

            foreach (var component in discoveredComponents)
            {
                // Each registration is separate, so a class found under two handler interfaces
                // gets two distinct singleton instances.
                commandsBuilder.Services.AddSingleton(component.serviceType, component.serviceImpl);
            }

            return commandsBuilder;
        }
    }
}
