/*
 * Stores objects in an IDistributedCache as bytes produced by IBinarySerializer and records a hit,
 * miss or write for each key in the metrics tracker. Reads fetch the bytes under a semaphore and
 * deserialize them afterwards. A write with no duration falls back to DefaultDuration from the
 * bound options.
 */
using GartaRix.Caching.Metrics;
using GartaRix.Serialization;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace GartaRix.Caching
{
    public class DistributedObjectCache : IDistributedObjectCache
    {
        private readonly IBinarySerializer _serializer;
        private readonly IDistributedCache _cache;
        private readonly IOptions<ObjectCacheConfiguration> _cachingOptions;
        private readonly ActionBlock<(string, byte[] instance, CacheEntryDuration)> _setCache;
        private readonly ICacheMetricsTracker _metricsTracker;
        private readonly SemaphoreSlim _syncLock = new SemaphoreSlim(1, 1);
        public DistributedObjectCache(IDistributedCache cache, IBinarySerializer serializer, IOptions<ObjectCacheConfiguration> cachingOptions, ICacheMetricsTracker metricsTracker)
        {
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
            _cachingOptions = cachingOptions ?? throw new ArgumentNullException(nameof(cachingOptions));
            _setCache = new ActionBlock<(string, byte[] instance, CacheEntryDuration)>(_ =>
            {
                return;
            });
            _metricsTracker = metricsTracker ?? throw new ArgumentNullException(nameof(metricsTracker));
        }

        public async Task<T> GetAsync<T>(string key)
        {
            // The semaphore allows one fetch at a time per instance; as a singleton that means one
            // for the whole app. The finally block releases it even when the fetch throws.
            await _syncLock.WaitAsync();
            byte[] value;
            try
            {
                value = await _cache.GetAsync(key);
            }
            finally
            {
                _syncLock.Release();
            }

            // An absent key returns default(T) and counts as a miss. Deserialization happens only
            // on a hit.
            if (value is null)
            {
                _metricsTracker.TrackMiss(key);
                return default;
            }
            _metricsTracker.TrackHit(key);
            return _serializer.Deserialize<T>(value);
        }

        /// <summary>
        /// Removal does not touch the metrics tracker.
        /// </summary>
        public async Task RemoveAsync(string key)
        {
            await _cache.RemoveAsync(key).ConfigureAwait(false);
        }

        public async Task SetAsync<T>(string key, T instance, CacheEntryDuration duration)
        {
            // The write is counted before serialization, so it is counted even if serialization or
            // storing throws.
            _metricsTracker.TrackWrite(key);

            // A null duration takes the configured default, which is 900,000 ms (15 minutes)
            // unless configuration overrides it.
            duration ??= _cachingOptions.Value.DefaultDuration;
            duration ??= _cachingOptions.Value.DefaultDuration;
            var bytes = _serializer.Serialize(instance);
            await _cache.SetAsync(key, bytes, duration.ToDistributed()).ConfigureAwait(false);
        }
    }
}
