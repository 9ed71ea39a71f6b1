/*
 * Fluent helper that adds command dispatchers and handlers to a service collection as singletons,
 * returning itself so that calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;

namespace GartaRix.Commands
{
    public class CommandsBuilder
    {
        public CommandsBuilder(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public CommandsBuilder AddDispatcher<TDispatcher>() where TDispatcher : class, ICommandDispatcher
        {
            // AddSingleton adds a new registration rather than replacing one, so if this is called
            // twice, resolving a single ICommandDispatcher yields the last one added.
            Services.AddSingleton<ICommandDispatcher, TDispatcher>();
            return this;
        }

        public CommandsBuilder AddHandler<TCommand, TCommandHandler>() where TCommand : ICommand where TCommandHandler : class, ICommandHandler<TCommand>
        {
            // The handler is registered as a singleton, so one instance serves every dispatch of
            // TCommand from this container.
            Services.AddSingleton<ICommandHandler<TCommand>, TCommandHandler>();
            return this;
        }

        public CommandsBuilder AddHandler<TCommand, TCommandResult, TCommandHandler>() where TCommand : ICommand<TCommandResult> where TCommandHandler : class, ICommandHandler<TCommand, TCommandResult>
        {
            // Handlers for commands that return a result are registered against the two-argument
            // handler interface.
            Services.AddSingleton<ICommandHandler<TCommand, TCommandResult>, TCommandHandler>();
            return this;
        }
    }
}
