/*
 * Gives the default registration name and the header word the Basic handler matches.
 */
namespace GartaRix.AspNetCore.Authentication.Basic
{
    public static class BasicAuthenticationDefaults
    {
        public static readonly string AuthenticationScheme = "Basic";
    }
}
