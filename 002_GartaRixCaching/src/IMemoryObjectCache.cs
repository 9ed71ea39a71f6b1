/*
 * Synchronous contract for storing, reading and removing typed objects by key.
 */
namespace GartaRix.Caching
{
    public interface IMemoryObjectCache
    {
        void Set<T>(string key, T instance, CacheEntryDuration duration);
        T Get<T>(string key);
        void Remove(string key);
    }
}
