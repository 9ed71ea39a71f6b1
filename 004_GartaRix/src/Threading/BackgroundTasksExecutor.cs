/*
 * Base contract for executors that start, accept queued operations and stop; each queued operation
 * is a delegate that takes a cancellation token and returns a task.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Threading
{
    public abstract class BackgroundTasksExecutor
    {
        public abstract Task StartAsync(CancellationToken cancellationToken);
        public abstract void Enqueue(Func<CancellationToken, Task> backgroundOperation);
        public abstract Task StopAsync();

        /// <summary>
        /// Null options or logger are rejected here, so derived executors can use both properties
        /// without checks.
        /// </summary>
        protected BackgroundTasksExecutor(IOptions<BackgroundTasksExecutorOptions> options, ILogger<BackgroundTasksExecutor> logger)
        {
            Options = options ?? throw new ArgumentNullException(nameof(options));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected IOptions<BackgroundTasksExecutorOptions> Options { get;  }
        
        protected ILogger<BackgroundTasksExecutor> Logger { get; }
    }
}
