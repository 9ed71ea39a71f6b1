/*
 * Holds one page of items together with the paging figures; the constructor copies the items into
 * the list and stores the numbers without checking them.
 */
using System.Collections.Generic;

namespace GartaRix.Collections
{
    public class PagedList<T> : List<T>
    {
        public PagedList(IEnumerable<T> source, int totalCount, int page, int pageSize)
        {
            AddRange(source);

            TotalCount = totalCount;
            PageSize = pageSize;
            CurrentPage = page;
        }

        public int TotalCount { get; }
        public int CurrentPage { get; }
        public int PageSize { get; }
    }
}
