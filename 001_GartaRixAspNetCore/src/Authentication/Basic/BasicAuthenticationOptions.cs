/*
 * Options for the Basic scheme, where Realm is the name sent in the challenge header.
 */
using Microsoft.AspNetCore.Authentication;

namespace GartaRix.AspNetCore.Authentication.Basic
{
    public class BasicAuthenticationOptions : AuthenticationSchemeOptions
    {
        public string Realm { get; set; }
    }
}
