/*
 * Gives the default registration name and the header word the Bearer handler matches.
 */
namespace GartaRix.AspNetCore.Authentication.Bearer
{
    public static class BearerAuthenticationDefaults
    {
        public static readonly string AuthenticationScheme = "Bearer";
    }
}
