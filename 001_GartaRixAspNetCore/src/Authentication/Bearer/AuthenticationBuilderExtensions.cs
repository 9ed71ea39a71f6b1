/*
 * Registers the Bearer handler under the given or default scheme name, with the token checker it
 * delegates to. A null options callback becomes a no-op.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace GartaRix.AspNetCore.Authentication.Bearer
{
    public static class AuthenticationBuilderExtensions
    {
        public static AuthenticationBuilder AddBearer<TAuthService>(
            this AuthenticationBuilder builder,
            string authenticationScheme = null,
            Action<BearerAuthenticationOptions> configureOptions = null)
            where TAuthService : class, IBearerAuthenticationService
        {
            // As a singleton, one TAuthService instance checks the token of every request.
            builder.Services.AddSingleton<IBearerAuthenticationService, TAuthService>();

            return builder.AddScheme<BearerAuthenticationOptions, BearerAuthenticationHandler>(
                authenticationScheme ?? BearerAuthenticationDefaults.AuthenticationScheme,
                configureOptions ?? (_ => { }));
        }
    }
}
