/*
 * Turns a cache lifetime, given as milliseconds, a TimeSpan or an absolute DateTimeOffset, into a
 * relative expiration for either the distributed or the memory cache options. The implicit
 * operators let callers pass any of those three values where a CacheEntryDuration is expected.
 * Every form is stored as milliseconds, and both option builders share the same conversion.
 */
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using System;

namespace GartaRix.Caching
{
    public class CacheEntryDuration
    {
        private readonly double _durationMs;

        public CacheEntryDuration(int durationMs)
        {
            _durationMs = durationMs;
        }

        public CacheEntryDuration(TimeSpan timeSpan)
        {
            _durationMs = timeSpan.TotalMilliseconds;
        }

        public CacheEntryDuration(DateTimeOffset dateTimeOffset)
        {
            // The distance to the target time is measured once, when this object is built. Reusing
            // the object later does not move its expiry, and a target time already in the past
            // gives a negative value.
            _durationMs = dateTimeOffset.Subtract(DateTimeOffset.Now).TotalMilliseconds;
        }

        public static implicit operator CacheEntryDuration(int ms)
        {
            return new CacheEntryDuration(ms);
        }

        public static implicit operator CacheEntryDuration(TimeSpan timeSpan)
        {
            return new CacheEntryDuration(timeSpan);
        }

        public static implicit operator CacheEntryDuration(DateTimeOffset dateTimeOffset)
        {
            return new CacheEntryDuration(dateTimeOffset);
        }

        internal DistributedCacheEntryOptions ToDistributed()
        {
            return new DistributedCacheEntryOptions()
            {
                AbsoluteExpirationRelativeToNow = ToRelativeSpan(),
            };
        }

        internal MemoryCacheEntryOptions ToMemory()
        {
            return new MemoryCacheEntryOptions()
            {
                AbsoluteExpirationRelativeToNow = ToRelativeSpan(),
            };
        }

        private TimeSpan ToRelativeSpan()
        {
            var span = TimeSpan.FromMilliseconds(_durationMs);
            // Both option types reject a relative expiration that is zero or negative. Such values
            // become one tick instead, so an entry with 0 ms or a past DateTimeOffset is stored
            // but expires almost at once.
            return span > TimeSpan.Zero ? span : TimeSpan.FromTicks(1);
        }
    }
}
