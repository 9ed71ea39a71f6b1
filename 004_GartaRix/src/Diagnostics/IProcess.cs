/*
 * Abstraction over an external process: start it, wait for it to exit, read its output streams and
 * write its input.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Diagnostics
{
    public interface IProcess : System.IDisposable
    {
        void Start();

        Task WaitForExitAsync(CancellationToken cancellationToken = default);

        Task<string> ReadStdOutToEndAsync();

        Task<string> ReadStdErrToEndAsync();

        Task WriteToStdInputAsync(string input);
    }
}
