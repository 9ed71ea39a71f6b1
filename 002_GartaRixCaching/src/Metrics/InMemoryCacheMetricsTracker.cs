/*
 * Counts hits, misses and writes per key in three thread-safe dictionaries. No member in the class
 * reads the counts back.
 */
using System.Collections.Concurrent;

namespace GartaRix.Caching.Metrics
{
    public class InMemoryCacheMetricsTracker : ICacheMetricsTracker
    {
        private readonly ConcurrentDictionary<string, long> _hits = new ConcurrentDictionary<string, long>();
        private readonly ConcurrentDictionary<string, long> _misses = new ConcurrentDictionary<string, long>();
        private readonly ConcurrentDictionary<string, long> _writes = new ConcurrentDictionary<string, long>();

        public void TrackHit(string key)
        {
            Track(_hits, key);
        }

        public void TrackMiss(string key)
        {
            Track(_misses, key);
        }

        public void TrackWrite(string key)
        {
            Track(_writes, key);
        }

        private void Track(ConcurrentDictionary<string, long> dictionary, string key)
        {
            // The first event for a key stores 1 and later events add one: two hits on the same
            // key give 1, then 2. A null key throws ArgumentNullException.
            dictionary.AddOrUpdate(key, 1, (_, v) => ++v);
        }
    }
}
