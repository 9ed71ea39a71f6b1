/*
 * Handler contract for a command that produces a result of type TCommandResult.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Commands
{
    public interface ICommandHandler<in TCommand, TCommandResult> where TCommand : ICommand<TCommandResult>
    {
        Task<TCommandResult> HandleAsync(TCommand command, CancellationToken cancellationToken = default);
    }
}
