/*
 * Builds a PagerModel from the invocation arguments and renders the component's default view with
 * it. When pagerSize is not passed, it is three.
 */
using GartaRix.AspNetCore.Models;
using Microsoft.AspNetCore.Mvc;

namespace GartaRix.AspNetCore.ViewComponents
{
    [ViewComponent]
    public class PagerViewComponent : ViewComponent
    {
        public IViewComponentResult Invoke(int totalPages, int currentPage, string linkTemplate, int pagerSize = 3)
        {
            return View(new PagerModel(totalPages, currentPage, linkTemplate, pagerSize));
        }
    }
}
