/*
 * Checks a decoded user name and password, and returns null when the credentials are rejected.
 */
using Microsoft.AspNetCore.Http;
using System.Security.Principal;
using System.Threading.Tasks;

namespace GartaRix.AspNetCore.Authentication.Basic
{
    public interface IBasicAuthenticationService
    {
        Task<IIdentity> AuthenticateAsync(HttpContext context, string username, string password);
    }
}
