/*
 * Holds what a pager view needs: the page count, the current page, a link pattern and the pager
 * size.
 */
namespace GartaRix.AspNetCore.Models
{
    public class PagerModel
    {
        public PagerModel(int totalPages, int currentPage, string linkTemplate, int pagerSize = 3)
        {
            TotalPages = totalPages;
            CurrentPage = currentPage;
            LinkTemplate = linkTemplate;
            PagerSize = pagerSize;
        }

        public int TotalPages { get; }
        
        public int CurrentPage { get; }

        public string LinkTemplate { get; }

        public int PagerSize { get; }

        /// <summary>
        /// Replaces every "{page}", so the template "/list?p={page}" with page 4 gives "/list?p=4".
        /// A null template gives null.
        /// </summary>
        public string Link(int page) => LinkTemplate?.Replace("{page}", page.ToString());
    }
}
