/*
 * Builds a page from a multi-result query whose first result set holds the total count and whose
 * second holds the page rows, so the order of the NextAsync calls matters.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using GartaRix.Collections;

namespace GartaRix.Data
{
    public static class IQueryMultipleResultExtensions
    {
        public static async Task<PagedList<T>> ToPagedListAsync<T>(
            this IQueryMultipleResult result,
            int skip,
            int take
        ) {
            // First() throws when the count result set has no rows.
            int totalCount = (await result.NextAsync<int>()).First();
            return new PagedList<T>(
                await result.NextAsync<T>(),
                totalCount,
                skip,
                take
            );
        }
    }
}
