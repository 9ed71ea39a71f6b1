/*
 * Wraps System.Diagnostics.Process behind IProcess. A TaskCompletionSource completed by the Exited
 * event lets callers await exit with cancellation; the stream methods delegate to the process's
 * redirected streams. Start must be called before waiting or using the streams, and Dispose
 * detaches the event handler before releasing the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Diagnostics
{
    public class SystemProcess : IProcess
    {
        private readonly Process _process;
        /// <summary>
        /// Shared by all WaitForExitAsync calls, and completed once by the Exited handler.
        /// </summary>
        private readonly TaskCompletionSource<bool> _processExited = new TaskCompletionSource<bool>();

        public SystemProcess(ProcessStartInfo startInfo)
        {
            // EnableRaisingEvents must be true for Exited to fire, and the exit wait depends on
            // that event.
            _process = new Process
            {
                EnableRaisingEvents = true,
                StartInfo = startInfo
            };

            _process.Exited += Process_Exited;
        }

        public void Dispose()
        {
            _process.Exited -= Process_Exited;
            _process.Dispose();
        }

        public void Start() => _process.Start();

        public async Task WaitForExitAsync(CancellationToken cancellationToken = default)
        {
            if (_process.HasExited)
            {
                return;
            }

            // Cancelling completes the shared source as cancelled, and that outcome stands; the
            // later TrySetResult from the exit event has no effect, so later waits return normally
            // only through the HasExited check. The registration is removed once the await ends.
            using (cancellationToken.Register(() => _processExited.TrySetCanceled()))
            {
                await _processExited.Task;
            }
        }

        /// <summary>
        /// Needs RedirectStandardOutput in the start settings; reads until the process closes its
        /// output.
        /// </summary>
        public Task<string> ReadStdOutToEndAsync() => _process.StandardOutput.ReadToEndAsync();

        public Task<string> ReadStdErrToEndAsync() => _process.StandardError.ReadToEndAsync();

        public async Task WriteToStdInputAsync(string input)
        {
            if (input is not null)
            {
                // Writes UTF-8 without a byte-order mark. Disposing the writer closes standard
                // input, so the process sees end of input and only one write can be made per
                // process. Null input writes nothing and leaves input open.
                using (var inputStreamWriter = new StreamWriter(_process.StandardInput.BaseStream, new UTF8Encoding(false)))
                {
                    await inputStreamWriter.WriteAsync(input);
                    inputStreamWriter.Close();
                }
            }
        }

        private void Process_Exited(object sender, EventArgs e)
            => _processExited.TrySetResult(true);
    }
}
