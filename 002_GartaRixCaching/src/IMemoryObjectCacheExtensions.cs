/*
 * Get-or-create for the memory cache using double-checked locking around a static semaphore. That
 * lock is separate from the distributed extension's lock and is shared by every memory cache and
 * key. Default values such as 0, false or null count as misses, so they are never served from
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Caching
{
    public static class IMemoryObjectCacheExtensions
    {
        private static readonly SemaphoreSlim _asyncLock = new SemaphoreSlim(1, 1);
        public static async ValueTask<T> GetOrAddAsync<T>(this IMemoryObjectCache cache, string cacheKey, CacheEntryDuration duration, Func<ValueTask<T>> instanceFactory, Func<T, ValueTask> onAddedToCache = null)
        {
            var instance = cache.Get<T>(cacheKey);
            if (!EqualityComparer<T>.Default.Equals(instance, default))
            {
                return instance;
            }
            await _asyncLock.WaitAsync();
            try
            {
                // Re-read under the lock, since a waiting caller may find the key filled by the
                // caller ahead of it.
                instance = cache.Get<T>(cacheKey);
                if (!EqualityComparer<T>.Default.Equals(instance, default))
                {
                    return instance;
                }
                instance = await instanceFactory();
                // A null factory result is returned without being stored.
                if (instance == null)
                {
                    return default;
                }

                cache.Set(cacheKey, instance, duration);
                if (onAddedToCache != null)
                {
                    // Runs before the lock is released, so a slow callback holds up other misses.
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
