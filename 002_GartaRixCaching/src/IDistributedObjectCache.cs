/*
 * Async contract for storing, reading and removing typed objects by string key.
 */
using System.Threading.Tasks;

namespace GartaRix.Caching
{
    public interface IDistributedObjectCache
    {
        Task SetAsync<T>(string key, T instance, CacheEntryDuration duration);
        Task<T> GetAsync<T>(string key);
        Task RemoveAsync(string key);
    }
}
