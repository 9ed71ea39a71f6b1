/*
 * Contract for components that need asynchronous setup before use.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix
{
    public interface IAsyncInitializable
    {
        Task InitializeAsync(CancellationToken cancellationToken = default);
    }
}
