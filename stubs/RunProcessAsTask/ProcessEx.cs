// Stands in for RunProcessAsTask's ProcessEx (not served): runs a process as a task on
// System.Diagnostics.Process. Only the member 017's ProcessLauncher calls.
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace RunProcessAsTask
{
    public static class ProcessEx
    {
        /// <summary>
        /// Starts the process and completes when it exits. Cancelling kills the process (and its
        /// children) and ends the task with OperationCanceledException.
        /// </summary>
        public static async Task RunAsync(ProcessStartInfo processStartInfo, CancellationToken cancellationToken)
        {
            using var process = Process.Start(processStartInfo);
            try
            {
                await process.WaitForExitAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                try
                {
                    process.Kill(true);
                }
                catch (InvalidOperationException)
                {
                    // already exited
                }
                throw;
            }
        }
    }
}
