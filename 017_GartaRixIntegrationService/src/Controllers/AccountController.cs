/*
 * Cookie sign-in for the single user held in the first ServiceConfiguration row. Login compares
 * the posted name without regard to case and the password with the unprotected stored value, then
 * issues a cookie and redirects. Logout removes the cookie and returns to the login page. Posts
 * must carry an antiforgery token through AutoValidateAntiforgeryToken.
 */
using System.Security.Claims;
using GartaRix.Data;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;

namespace GartaRix.Integration.Service.Controllers;

/// <summary>
///     sign-in and sign-out against the one Configuration row
/// </summary>
[AutoValidateAntiforgeryToken]
public class AccountController : Controller
{
    private readonly ILogger<AccountController> _logger;
    private readonly IAsyncRepository<ServiceConfiguration> _config;
    private readonly IDataProtector _protector;

    public AccountController(ILogger<AccountController> logger, IAsyncRepository<ServiceConfiguration> config, IDataProtectionProvider provider)
    {
        _logger = logger;
        _config = config;
        // The purpose must match the one used when the password was stored, or the stored value
        // cannot be unprotected.
        _protector = provider.CreateProtector(Constants.Purpose);
    }

    public IActionResult Login(string returnUrl = null)
    {
        ViewBag.ReturnUrl = returnUrl;
        return View(new LoginViewModel());
    }

    [HttpPost]
    public async Task<IActionResult> Login(LoginViewModel model, string returnUrl = null)
    {
        // An invalid model skips the check and shows the form again with its errors.
        if (ModelState.IsValid)
        {
            // the stored password is protected with the service purpose
            var conf = _config.All().FirstOrDefault();
            if (conf != null && string.Equals(conf.UserName, model.User, StringComparison.OrdinalIgnoreCase)
                && _protector.TryUnprotect(conf.Password) == model.Password)
            {
                var identity = new ClaimsIdentity([new Claim(ClaimTypes.Name, conf.UserName)], CookieAuthenticationDefaults.AuthenticationScheme);
                // IsPersistent decides whether the cookie outlives the browser session.
                await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity),
                    new AuthenticationProperties { IsPersistent = model.IsPersistent });
                _logger.LogInformation("user signed in: " + conf.UserName);
                // A returnUrl that is not local falls back to the dashboard, so LocalRedirect only
                // receives a local path.
                return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "~/Dashboard/Index");
            }

            _logger.LogWarning("sign-in refused: " + model.User);
            ModelState.AddModelError(string.Empty, "Invalid user name or password.");
        }

        ViewBag.ReturnUrl = returnUrl;
        return View(model);
    }

    [HttpPost]
    public async Task<IActionResult> Logout()
    {
        await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
        return RedirectToAction(nameof(Login));
    }
}
