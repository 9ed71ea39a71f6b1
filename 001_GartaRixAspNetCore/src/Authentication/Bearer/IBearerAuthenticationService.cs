/*
 * Validates a bearer token and returns the caller's identity, or null to reject it.
 */
using Microsoft.AspNetCore.Http;
using System.Security.Principal;
using System.Threading.Tasks;

namespace GartaRix.AspNetCore.Authentication.Bearer
{
    public interface IBearerAuthenticationService
    {
        Task<IIdentity> AuthenticateAsync(HttpContext context, string token);
    }
}
