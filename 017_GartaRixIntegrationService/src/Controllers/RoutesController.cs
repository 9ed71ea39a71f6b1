/*
 * Manages routing entries through an authorized, antiforgery-checked MVC UI: a paged index page
 * plus modal partials for creating, editing and deleting a route. All reads and writes go through
 * the injected route repository. Create and Get fill the same edit partial, and the posted form
 * comes back to Update. Update uses OriginalId to choose between inserting a new route and
 * updating an existing one, so a route's Id itself can be changed on edit. Deleting takes two
 * steps: a confirmation partial, then a POST that removes the route.
 */
using System.Threading.Tasks;
using GartaRix.Data;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using GartaRix.Integration.Service.Models.DmlQueries;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Route = GartaRix.Integration.Service.Models.Route;

namespace GartaRix.Integration.Service.Controllers;

/// <summary>
///     routes controller
/// </summary>
[AutoValidateAntiforgeryToken]
[Authorize]
public class RoutesController : Controller
{
    private readonly ILogger<RoutesController> _logger;
    private readonly IAsyncRepository<Route> _routes;

    /// <summary>
    ///     constructor
    /// </summary>
    /// <param name="logger">logger</param>
    /// <param name="routes">routes repository</param>
    public RoutesController(ILogger<RoutesController> logger, IAsyncRepository<Route> routes)
    {
        _logger = logger;
        _routes = routes;
    }

    /// <summary>
    ///     routes index
    /// </summary>
    /// <param name="page">page number, default 1</param>
    /// <returns>routes index</returns>
    public IActionResult Index(int? page = 1)
    {
        // Pages are 1-based: page 3 gives skip (3 - 1) * 10 = 20, so rows 21 to 30 are shown.
        const int pageSize = 10;
        var skip = (page!.Value - 1) * pageSize;

        var model = new RoutesViewModel
        {
            Routes = _routes.All()
                .OrderBy(o => o.Id)
                .Skip(skip)
                .Take(pageSize),
            TotalPages = _routes.Count().ToPages(pageSize),
            Page = page.Value
        };

        return View(model);
    }

    ///<summary>
    /// new route form
    ///</summary>
    public IActionResult Create()
    {
        // OriginalId stays empty, which makes Update insert rather than update; new routes start
        // out enabled.
        var model = new RouteViewModel { Enabled = true };
        return PartialView("_RouteModalPartial", model);
    }
    
    /// <summary>
    ///     get route
    /// </summary>
    /// <param name="id">route id</param>
    /// <returns>route</returns>
    public async Task<IActionResult> Get(string id)
    {
        var route = await _routes.QueryOneAsync(new RouteSelectQuery { Id = id });
            
        // OriginalId keeps the stored Id, so Update can find the row even if the user edits the Id
        // field.
        var model = new RouteViewModel
        {
            Id = route.Id,
            Description = route.Description,
            Type = route.Type,
            Path = route.Path,
            Format = route.Format,
            Form = route.Form,
            Enabled = route.Enabled,
            OriginalId = route.Id
        };

        return PartialView("_RouteModalPartial", model);
    }

    /// <summary>
    ///     route confirmation
    /// </summary>
    /// <param name="id">route id</param>
    /// <returns>route confirmation</returns>
    public IActionResult Delete(string id)
    {
        var model = new RouteDeleteViewModel { Id = id };
        return PartialView("_RouteDeleteModalPartial", model);
    }
    
    /// <summary>
    ///     delete routing
    /// </summary>
    /// <param name="model">route model</param>
    /// <returns>delete</returns>
    [HttpPost]
    public async Task<IActionResult> Delete(RouteDeleteViewModel model)
    {
        // An invalid post skips the delete. The same partial is returned either way so the modal
        // can re-render.
        if (ModelState.IsValid)
            await _routes.DeleteAsync(model.Id);

        return PartialView("_RouteDeleteModalPartial", model);
    }

    ///<summary>
    /// create or update a route
    ///</summary>
    ///<param name="model">route model</param>
    [HttpPost]
    public async Task<IActionResult> Update(RouteViewModel model)
    {
        if (ModelState.IsValid)
        {
            try
            {
                // An empty OriginalId means the form came from Create. CreatedOn is set only on
                // insert, and in UTC.
                if (string.IsNullOrEmpty(model.OriginalId))
                {
                    await _routes.InsertAsync(new Route
                    {
                        Id = model.Id,
                        Description = model.Description,
                        Type = model.Type,
                        Path = model.Path,
                        Format = model.Format,
                        Form = model.Form,
                        Enabled = model.Enabled,
                        CreatedOn = DateTime.UtcNow
                    });

                    _logger.LogInformation("new route created: " + model.Id);
                }
                else
                    await _routes.QueryAsync(new RouteUpdateQuery
                    {
                        Id = model.Id,
                        Description = model.Description,
                        Type = model.Type,
                        Path = model.Path,
                        Format = model.Format,
                        Form = model.Form,
                        Enabled = model.Enabled,
                        OriginalId = model.OriginalId
                    });
            }
            catch (Exception e)
            {
                // Repository errors from the insert or update are shown in the modal under the
                // Routes key instead of failing the request.
                if (ModelState.IsValid)
                    ModelState.AddModelError("Routes", e.Message);
            }
        }

        // Success and failure both return the edit partial with the posted model, so validation
        // and error messages reach the modal.
        return PartialView("_RouteModalPartial", model);
    }
}
