/*
 * Registers the Basic handler under the given or default scheme name, together with the credential
 * checker it calls.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace GartaRix.AspNetCore.Authentication.Basic
{
    public static class AuthenticationBuilderExtensions
    {
        public static AuthenticationBuilder AddBasic<TAuthService>(
            this AuthenticationBuilder builder,
            string authenticationScheme = null,
            Action<BasicAuthenticationOptions> configureOptions = null)
            where TAuthService : class, IBasicAuthenticationService
        {
            // As a singleton, one TAuthService instance serves every request. A null
            // configureOptions below becomes a no-op delegate.
            builder.Services.AddSingleton<IBasicAuthenticationService, TAuthService>();

            return builder.AddScheme<BasicAuthenticationOptions, BasicAuthenticationHandler>(
                authenticationScheme ?? BasicAuthenticationDefaults.AuthenticationScheme,
                configureOptions ?? (_ => { }));
        }
    }
}
