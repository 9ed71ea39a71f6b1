/*
 * Accepts Authorization headers with the scheme "Bearer" and passes the raw token, unparsed, to
 * the injected IBearerAuthenticationService. The service returns an identity, or null to reject,
 * and that result goes back to the base handler. Unlike the Basic handler, this one adds no
 * challenge header and does not screen out an empty token.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Text.Encodings.Web;
using HttpContext = Microsoft.AspNetCore.Http.HttpContext;

namespace GartaRix.AspNetCore.Authentication.Bearer
{
    public class BearerAuthenticationHandler : BaseAuthenticationHandler<BearerAuthenticationOptions>
    {
        private readonly IBearerAuthenticationService _bearerAuthenticator;

        public BearerAuthenticationHandler(IBearerAuthenticationService basicAuthenticator,
            IOptionsMonitor<BearerAuthenticationOptions> options, ILoggerFactory logger, UrlEncoder encoder,
            ISystemClock clock) : base(BearerAuthenticationDefaults.AuthenticationScheme, options, logger, encoder, clock)
        {
            _bearerAuthenticator = basicAuthenticator ?? throw new ArgumentNullException(nameof(basicAuthenticator));
        }

        /// <summary>
        /// The token is null when the header holds only the scheme word, so the service must accept
        /// a null argument.
        /// </summary>
        protected override Task<IIdentity> AuthenticateAsync(HttpContext context, string authenticationParameter)
            => _bearerAuthenticator.AuthenticateAsync(context, authenticationParameter);
    }
}
