/*
 * Options for the distributed object cache: a default entry lifetime and a set of metrics
 * switches.
 */
namespace GartaRix.Caching
{
    public class ObjectCacheConfiguration
    {
        public MetricsConfiguration Metrics { get; set; } = new MetricsConfiguration();
        /// <summary>
        /// 15 * 60000 = 900,000 ms, fifteen minutes, converted through CacheEntryDuration's
        /// implicit int operator.
        /// </summary>
        public CacheEntryDuration DefaultDuration { get; set; } = 15 * 60000;

        /// <summary>
        /// Metrics switches and a key list, bound from configuration.
        /// </summary>
        public class MetricsConfiguration
        {
            public bool UseCounters { get; set; }
            public bool UseMeters { get; set; }
            public bool TrackHits { get; set; }
            public bool TrackHitsByKey { get; set; }
            public bool TrackMisses { get; set; }
            public bool TrackMissesByKey { get; set; }
            public bool TrackWrites { get; set; }
            public bool TrackWritesByKey { get; set; }
            public string[] TrackKeys { get; set; }
        }
    }
}
