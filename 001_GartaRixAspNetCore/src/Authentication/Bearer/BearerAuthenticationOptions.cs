/*
 * Options for the Bearer scheme, which add nothing to the framework's base scheme options.
 */
using Microsoft.AspNetCore.Authentication;

namespace GartaRix.AspNetCore.Authentication.Bearer
{
    public class BearerAuthenticationOptions : AuthenticationSchemeOptions
    {
    }
}
