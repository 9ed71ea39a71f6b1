using Microsoft.AspNetCore.Mvc;

namespace GartaRix.Integration.Service.Controllers;

/// <summary>
///     home controller
/// </summary>
public class HomeController : Controller
{
    /// <summary>
    ///     constructor
    /// </summary>
    public HomeController() 
    {
    }

    public IActionResult Index()
    {
        // "~/" resolves against the app base path, so the root still lands on the dashboard under
        // a virtual directory.
        return Redirect("~/Dashboard/Index");
    }
}
