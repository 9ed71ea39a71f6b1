/*
 * Sends commands to handlers resolved from the service provider on every call, without caching.
 * The void overload resolves ICommandHandler<TCommand> directly unless the command's static type
 * is plain ICommand; in that case it builds the handler type from the runtime type and calls
 * HandleAsync through reflection. The result overload always takes the reflection path. Exceptions
 * are logged and rethrown.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GartaRix.Commands
{
    public class ServiceProviderCommandDispatcher : ICommandDispatcher
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<ServiceProviderCommandDispatcher> _logger;

        public ServiceProviderCommandDispatcher(IServiceProvider serviceProvider, ILogger<ServiceProviderCommandDispatcher> logger)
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

                // A command passed as ICommand would resolve ICommandHandler<ICommand>, so the
                // runtime type is used to find the handler registered for the concrete command.
                if (commandType == typeof(ICommand))
                {
                    commandType = command.GetType();

                    var handlerType = typeof(ICommandHandler<>).MakeGenericType(commandType);
                    // Resolved afresh on every dispatch, so the handler's registered lifetime
                    // decides whether instances are shared.
                    var serviceInstance = _serviceProvider.GetService(handlerType);

                    // The lookup needs a public HandleAsync on the handler class with parameters
                    // (command type, CancellationToken); an explicit interface implementation is
                    // not matched.
                    var methodInfo = serviceInstance.GetType().GetMethod(name: nameof(ICommandHandler<TCommand>.HandleAsync), types: new[] { commandType, typeof(CancellationToken) });
                    // MethodInfo.Invoke wraps an exception thrown synchronously in a
                    // TargetInvocationException, while exceptions inside an async HandleAsync
                    // travel in the returned task and surface unwrapped at the await.
                    await (methodInfo.Invoke(serviceInstance, new object[] { command, cancellationToken }) as Task);
                }
                else
                {
                    var handler = _serviceProvider.GetRequiredService<ICommandHandler<TCommand>>();

                    await handler.HandleAsync(command, cancellationToken);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, exc.Message);
                throw;
            }
        }

        public virtual async Task<TCommandResult> DispatchAsync<TCommandResult>(ICommand<TCommandResult> command, CancellationToken cancellationToken = default)
        {
            if (command is null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            try
            {
                var commandType = command.GetType();

                commandType = command.GetType();

                // For an A implementing ICommand<string>, this yields ICommandHandler<A, string>.
                var handlerType = typeof(ICommandHandler<,>).MakeGenericType(commandType, typeof(TCommandResult));
                var serviceInstance = _serviceProvider.GetService(handlerType);

                var methodInfo = serviceInstance.GetType().GetMethod(name: nameof(ICommandHandler<ICommand<TCommandResult>, TCommandResult>.HandleAsync), types: new[] { commandType, typeof(CancellationToken) });
                // Casting to Task<TCommandResult> matches the handler's return type, so the await
                // produces the result.
                return await (methodInfo.Invoke(serviceInstance, new object[] { command, cancellationToken }) as Task<TCommandResult>);
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, exc.Message);
                throw;
            }
        }
    }
}
