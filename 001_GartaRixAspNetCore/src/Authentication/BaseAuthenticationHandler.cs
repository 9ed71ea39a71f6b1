/*
 * Turns a request's Authorization header into an authentication result for a derived scheme.
 * HandleAuthenticateAsync parses the header and checks that its scheme word matches the name given
 * to the constructor. It then hands the rest of the header to the abstract AuthenticateAsync. A
 * null identity becomes a failure, and any other identity becomes a ticket under the registered
 * scheme name.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace GartaRix.AspNetCore.Authentication
{
    public abstract class BaseAuthenticationHandler<TOptions> : AuthenticationHandler<TOptions>
        where TOptions : AuthenticationSchemeOptions, new()
    {
        private const string AUTHORIZATION_HEADER_NAME = "Authorization";

        private readonly string _scheme;

        protected BaseAuthenticationHandler(string scheme, IOptionsMonitor<TOptions> options, ILoggerFactory logger,
            UrlEncoder encoder, ISystemClock clock)
            : base(options, logger, encoder, clock)
        {
            // This is the word matched against the header, which is separate from Scheme.Name, so
            // a handler registered as "Custom" still answers only to this word.
            _scheme = scheme ?? throw new ArgumentNullException(nameof(scheme));
        }

        protected abstract Task<IIdentity> AuthenticateAsync(Microsoft.AspNetCore.Http.HttpContext httpContext,
            string authenticationParameter);

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // A missing, unparseable or other-scheme header gives NoResult rather than Fail, so
            // the request is left unauthenticated instead of being reported as bad credentials.
            if (!Request.Headers.TryGetValue(AUTHORIZATION_HEADER_NAME, out var authorizationHeader))
            {
                return AuthenticateResult.NoResult();
            }

            if (!AuthenticationHeaderValue.TryParse(authorizationHeader, out var authorization))
            {
                return AuthenticateResult.NoResult();
            }

            // The match ignores case, so "basic" and "BASIC" both pass.
            if (!_scheme.Equals(authorization.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return AuthenticateResult.NoResult();
            }

            var identity = await AuthenticateAsync(Context, authorization.Parameter);

            if (identity == null)
            {
                return AuthenticateResult.Fail("Invalid authentication credentials");
            }

            return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name));
        }
    }
}
