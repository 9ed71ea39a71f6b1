/*
 * Lets a caller stop waiting on a task when a token is canceled, without cancelling the task
 * itself, which keeps running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Threading.Extensions
{
    public static class TaskExtensions
    {
        public static async Task WithCancellation(this Task task, CancellationToken cancellationToken)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();

            // The registration completes a helper task on cancellation; disposing it when the
            // method exits detaches the callback from the token.
            using var cancellationTokenRegistration =
                cancellationToken.Register(s => ((TaskCompletionSource<bool>) s).TrySetResult(true), taskCompletionSource);

            if (task != await Task.WhenAny(task, taskCompletionSource.Task).ConfigureAwait(false))
            {
                // Reached only when cancellation completes the helper before the task finishes.
                throw new OperationCanceledException(cancellationToken);
            }

            // The task has already finished, so this await only rethrows its exception or, in the
            // generic overload, returns its result.
            await task.ConfigureAwait(false);
        }

        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();

            using var cancellationTokenRegistration =
                cancellationToken.Register(s => ((TaskCompletionSource<bool>) s).TrySetResult(true), taskCompletionSource);

            if (task != await Task.WhenAny(task, taskCompletionSource.Task).ConfigureAwait(false))
            {
                throw new OperationCanceledException(cancellationToken);
            }

            return await task.ConfigureAwait(false);
        }
    }
}
