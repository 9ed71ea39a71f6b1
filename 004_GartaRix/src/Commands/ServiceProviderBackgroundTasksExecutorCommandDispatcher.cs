/*
 * Runs each dispatch as a work item on a BackgroundTasksExecutor, reusing the cached dispatcher's
 * logic for the handler call itself. Each overload returns a TaskCompletionSource's task at once.
 * The queued item runs the base dispatch, waits for it, and copies its outcome (cancelled, faulted
 * or completed) onto that source. The caller's token and the executor's token are linked, so
 * either one can cancel the handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GartaRix.Threading;

namespace GartaRix.Commands
{
    public class ServiceProviderBackgroundTasksExecutorCommandDispatcher : CachedServiceProviderCommandDispatcher
    {
        private readonly BackgroundTasksExecutor _backgroundTasksExecutor;

        public ServiceProviderBackgroundTasksExecutorCommandDispatcher(IServiceProvider serviceProvider, BackgroundTasksExecutor backgroundTasksExecutor, ILogger<ServiceProviderCommandDispatcher> logger)
            : base(serviceProvider, logger)
        {
            _backgroundTasksExecutor = backgroundTasksExecutor ?? throw new ArgumentNullException(nameof(backgroundTasksExecutor));
        }

        public override Task DispatchAsync<TCommand>(TCommand command, CancellationToken cancellationToken = default)
        {
            // The result type is TCommand only so that the source can be completed with the
            // command; callers see it as a plain Task.
            var tcs = new TaskCompletionSource<TCommand>();

            _backgroundTasksExecutor.Enqueue(async executorCancellationToken =>
            {
                // base calls the cached dispatcher's implementation non-virtually, so this
                // override is not re-entered. A null command makes that async method return a
                // faulted task, which reaches the caller through the source.
                var newTask = base.DispatchAsync(command, CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, executorCancellationToken).Token);

                // WhenAny completes when the task finishes without rethrowing its exception, so
                // its status can be inspected below.
                await Task.WhenAny(newTask);

                if (newTask.IsCanceled)
                {
                    tcs.SetCanceled();
                }
                else if (newTask.IsFaulted)
                {
                    // Passes the inner exceptions, so awaiting callers see the inner exception rather
                    // than the aggregate.
                    tcs.TrySetException(newTask.Exception.InnerExceptions);
                }
                else
                {
                    tcs.SetResult(command);
                }
            });

            return tcs.Task;
        }

        public override Task<TCommandResult> DispatchAsync<TCommandResult>(ICommand<TCommandResult> command, CancellationToken cancellationToken = default)
        {
            var tcs = new TaskCompletionSource<TCommandResult>();

            _backgroundTasksExecutor.Enqueue(async executorCancellationToken =>
            {
                var newTask = base.DispatchAsync(command, CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, executorCancellationToken).Token);

                await Task.WhenAny(newTask);

                if (newTask.IsCanceled)
                {
                    tcs.SetCanceled();
                }
                else if (newTask.IsFaulted)
                {
                    tcs.TrySetException(newTask.Exception.InnerExceptions);
                }
                else
                {
                    // The task has already completed successfully here, so reading Result does not
                    // block.
                    tcs.SetResult(newTask.Result);
                }
            });

            return tcs.Task;
        }
    }
}
