/*
 * Awaits a sequence of tasks, optionally limiting how many are taken from the sequence before
 * earlier ones complete.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Threading.Extensions
{
    public static class WhenAllExtensions
    {
        public static async Task WhenAll(this IEnumerable<Task> tasks, int? maxDegreeOfParalelism = null)
        {
            if (maxDegreeOfParalelism is null)
            {
                await Task.WhenAll(tasks);
                return;
            }

            var throttler = new SemaphoreSlim(maxDegreeOfParalelism.Value);
            var started = new List<Task>();
            
            foreach (var task in tasks)
            {
                // With a limit of 2, the third task is not pulled from the sequence until one of
                // the first two completes and its continuation releases a slot.
                await throttler.WaitAsync();
                task.ContinueWith(t => throttler.Release());
                started.Add(task);
            }

            // Waits on the tasks already enumerated; enumerating again would start lazy tasks twice.
            await Task.WhenAll(started);
        }
    }
}
