/*
 * Runs an async body over each item of a sequence with at most a given number of bodies in flight,
 * defaulting to the processor count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Threading.Extensions
{
    public static class ForEachAsyncExtensions
    {
        public static async Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> body, int? maxDegreeOfParallelism = null)
        {
            // Adapts an item-only body to the indexed overload by ignoring the index.
            await source.ForEachAsync((item,index) => body(item), maxDegreeOfParallelism);
        }
        
        public static async Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, int, Task> body, int? maxDegreeOfParallelism = null)
        {
            maxDegreeOfParallelism ??= Environment.ProcessorCount;

            if (maxDegreeOfParallelism < 1)
            {
                throw new ArgumentException("The max degree of parallelism should be greater than 0", nameof(maxDegreeOfParallelism));
            }

            using (var semaphore = new SemaphoreSlim(maxDegreeOfParallelism.Value, maxDegreeOfParallelism.Value))
            {

                // Task.WhenAll enumerates the whole sequence at once and starts one waiter per
                // item; with a limit of 2 and 5 items, two bodies run and three wait on the
                // semaphore. Exceptions surface only after all items finish.
                await Task.WhenAll(
                    source.Select(
                        async (item, index) =>
                        {
                            await semaphore.WaitAsync();
                            try
                            {
                                await body(item, index);
                            }
                            finally
                            {
                                // Released in finally so that a failing body frees its slot for
                                // the waiters.
                                semaphore.Release();
                            }
                        }));
            }
        }


    }
}
