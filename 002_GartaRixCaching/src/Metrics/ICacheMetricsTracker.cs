/*
 * Receives one call per cache hit, miss or write, keyed by cache key.
 */
namespace GartaRix.Caching.Metrics
{
    public interface ICacheMetricsTracker
    {
        void TrackHit(string key);
        void TrackMiss(string key);
        void TrackWrite(string key);
    }
}
