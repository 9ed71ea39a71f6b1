/*
 * Runs a repository query and keeps only its first result.
 */
using GartaRix.Core;
using System.Linq;
using System.Threading.Tasks;
namespace GartaRix.Data
{
  public static class IAsyncRespositoryExtensions
  {
    public static async Task<T> QueryOneAsync<T>(this IAsyncRepository<T> repository, IQuery<T> query) where T : class, new()
    {
      // Returns null when the query yields nothing.
      return (await repository.QueryAsync(query)).FirstOrDefault();
    }
  }
}
