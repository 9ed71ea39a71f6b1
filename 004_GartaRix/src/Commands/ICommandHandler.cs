/*
 * Handler contract for a command that returns no result.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Commands
{
    public interface ICommandHandler<in TCommand> where TCommand : ICommand
    {
        Task HandleAsync(TCommand command, CancellationToken cancellationToken = default);
    }
}
