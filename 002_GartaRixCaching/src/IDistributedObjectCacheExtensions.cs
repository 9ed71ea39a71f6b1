/*
 * Get-or-create for the distributed cache using double-checked locking. A read without the lock
 * comes first. On a miss it takes a static semaphore, reads again, and only then runs the factory,
 * stores the result and invokes the callback. The lock is shared by every cache and key in the
 * process, so only one factory runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Caching
{
    public static class IDistributedObjectCacheExtensions
    {
        private static readonly SemaphoreSlim _asyncLock = new SemaphoreSlim(1, 1);
        public static async ValueTask<T> GetOrAddAsync<T>(this IDistributedObjectCache cache, string cacheKey, CacheEntryDuration duration, Func<ValueTask<T>> instanceFactory, Func<T, ValueTask> onAddedToCache = null)
        {
            var instance = await cache.GetAsync<T>(cacheKey);
            // Fast path without the lock; a default value counts as a miss.
            if (!EqualityComparer<T>.Default.Equals(instance, default))
            {
                return instance;
            }
            // Any value type equal to its default, such as 0 or false, is never returned as a hit,
            // so the factory runs again on every call.
            await _asyncLock.WaitAsync();
            try
            {
                // Another caller may have filled the key while this one waited for the lock.
                instance = await cache.GetAsync<T>(cacheKey);
                if (!EqualityComparer<T>.Default.Equals(instance, default))
                {
                    return instance;
                }
                instance = await instanceFactory();
                // A null result is not cached, so the next call runs the factory again.
                if (instance == null)
                {
                    return default;
                }

                await cache.SetAsync(cacheKey, instance, duration);
                if (onAddedToCache != null)
                {
                    // The callback runs while the lock is held, which delays every other caller
                    // waiting on a miss.
                    await onAddedToCache(instance);
                }
                return instance;
            }
            finally
            {
                _asyncLock.Release();
            }

        }
    }
}
