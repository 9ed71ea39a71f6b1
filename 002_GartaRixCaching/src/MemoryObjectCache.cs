/*
 * Keeps objects in IMemoryCache as serialized bytes rather than as references, so each Get
 * deserializes the stored bytes. Unlike the distributed cache, it records no metrics and has no
 * default duration.
 */
using System;
using System.Collections.Generic;
using GartaRix.Serialization;
using Microsoft.Extensions.Caching.Memory;

namespace GartaRix.Caching
{
    public class MemoryObjectCache : IMemoryObjectCache
    {
        private readonly IBinarySerializer _serializer;
        private readonly IMemoryCache _cache;
        public MemoryObjectCache(IMemoryCache cache, IBinarySerializer serializer)
        {
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        public T Get<T>(string key)
        {
            var value = _cache.Get<byte[]>(key);
            // An absent key gives default(T) without calling the serializer.
            if (value is null)
            {
                return default;
            }
            return _serializer.Deserialize<T>(value);
        }

        public void Remove(string key)
        {
            _cache.Remove(key);
        }

        public void Set<T>(string key, T instance, CacheEntryDuration duration)
        {
            // There is no fallback here, so duration must be non-null.
            _cache.Set(key, _serializer.Serialize(instance), duration.ToMemory());
        }
    }
}
