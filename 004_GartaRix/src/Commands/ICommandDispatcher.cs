/*
 * Contract for sending a command to its handler, either only awaiting completion or also getting a
 * typed result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Commands
{
    public interface ICommandDispatcher
    {
        Task DispatchAsync<TCommand>(TCommand command, CancellationToken cancellationToken = default) where TCommand : ICommand;

        Task<TResult> DispatchAsync<TResult>(ICommand<TResult> command, CancellationToken cancellationToken = default);
    }
}
