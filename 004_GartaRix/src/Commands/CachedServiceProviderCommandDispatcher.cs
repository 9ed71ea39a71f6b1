/*
 * Sends commands to handlers resolved from the service provider, caching for each command type the
 * resolved handler instance and a compiled invoker for its HandleAsync method. The void overload
 * calls the typed handler directly when the command's static type is concrete, and takes the
 * cached reflection path only when the command is declared as plain ICommand. The result overload
 * always uses the cache, keyed by the command's runtime type. Both overloads share one cache and
 * log any exception before rethrowing it.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GartaRix.Extensions;
using Fasterflect;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GartaRix.Commands
{
    public class CachedServiceProviderCommandDispatcher : ICommandDispatcher
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<ServiceProviderCommandDispatcher> _logger;
        /// <summary>
        /// Keyed by the command's runtime type. The Lazy wrapper makes the resolve-and-compile step
        /// run once per type even when GetOrAdd races and builds more than one wrapper, because
        /// only the stored wrapper's Value is ever read.
        /// </summary>
        private readonly ConcurrentDictionary<Type, Lazy<(object ServiceInstance, MethodInvoker MethodCaller)>> _cachedHandlers = new ConcurrentDictionary<Type, Lazy<(object ServiceInstance, MethodInvoker MethodCaller)>>();

        public CachedServiceProviderCommandDispatcher(IServiceProvider serviceProvider, ILogger<ServiceProviderCommandDispatcher> logger)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public virtual async Task DispatchAsync<TCommand>(TCommand command, CancellationToken cancellationToken = default) where TCommand : ICommand
        {
            if (command is null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            try
            {
                var commandType = typeof(TCommand);

                // This branch runs when the caller passes a command typed as ICommand, such as a
                // variable declared ICommand that holds an A. Resolving ICommandHandler<ICommand>
                // would miss the handler registered for A, so the runtime type is used instead.
                if (commandType == typeof(ICommand))
                {
                    commandType = command.GetType();

                    // The handler instance is resolved once and then reused for every later
                    // dispatch of this command type, whatever lifetime it was registered with.
                    var cachedHandler = _cachedHandlers.GetOrAdd(commandType, type => new Lazy<(object, MethodInvoker)>(() =>
                    {
                        var handlerType = typeof(ICommandHandler<>).MakeGenericType(commandType);
                        var serviceInstance = _serviceProvider.GetService(handlerType);

                        // GetMethod looks for a public HandleAsync on the handler's concrete class
                        // with exactly the parameters (command type, CancellationToken), so a
                        // handler that implements the interface method explicitly is not found.
                        var methodInfo = serviceInstance.GetType().GetMethod(name: nameof(ICommandHandler<TCommand>.HandleAsync), types: new[] { commandType, typeof(CancellationToken) });
                        return (serviceInstance, methodInfo.DelegateForCallMethod());
                    }));

                    // The invoker returns object; casting it to Task lets the handler's
                    // asynchronous work be awaited, so its failures surface here.
                    await (cachedHandler.Value.MethodCaller.Invoke(cachedHandler.Value.ServiceInstance, new object[] { command, cancellationToken }) as Task);
                }
                else
                {
                    // With a concrete static type the generic service is resolved directly, and
                    // GetRequiredService throws when no handler is registered.
                    var handler = _serviceProvider.GetRequiredService<ICommandHandler<TCommand>>();

                    await handler.HandleAsync(command, cancellationToken);
                }
            }
            catch (Exception exc)
            {
                // Logs, then rethrows with a bare throw so that the original stack trace is kept.
                _logger.LogError(exc, exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Always goes through the cache. The handler type is built from the runtime type and
        /// TCommandResult: an A implementing ICommand&lt;int&gt; maps to ICommandHandler&lt;A,
        /// int&gt;.
        /// </summary>
        public virtual async Task<TCommandResult> DispatchAsync<TCommandResult>(ICommand<TCommandResult> command, CancellationToken cancellationToken = default)
        {
            if (command is null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            try
            {
                var commandType = command.GetType();

                var cachedHandler = _cachedHandlers.GetOrAdd(commandType, type => new Lazy<(object, MethodInvoker)>(() =>
                {
                    var handlerType = typeof(ICommandHandler<,>).MakeGenericType(commandType, typeof(TCommandResult));
                    var serviceInstance = _serviceProvider.GetService(handlerType);

                    var methodInfo = serviceInstance.GetType().GetMethod(name: nameof(ICommandHandler<ICommand<TCommandResult>, TCommandResult>.HandleAsync), types: new[] { commandType, typeof(CancellationToken) });
                    return (serviceInstance, methodInfo.DelegateForCallMethod());
                }));

                // The cast matches the handler's declared Task<TCommandResult> return type, so
                // awaiting it yields the result.
                return await (cachedHandler.Value.MethodCaller.Invoke(cachedHandler.Value.ServiceInstance, new object[] { command, cancellationToken }) as Task<TCommandResult>);
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, exc.Message);
                throw;
            }
        }
    }
}
