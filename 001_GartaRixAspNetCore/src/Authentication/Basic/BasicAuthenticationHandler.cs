/*
 * Reads HTTP Basic credentials by decoding the header parameter from Base64 and splitting it into
 * a user name and a password. It passes both to the injected IBasicAuthenticationService. A
 * malformed parameter returns null, which the base handler reports as a failure. A challenge adds
 * a WWW-Authenticate header that names the configured realm.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Text.Encodings.Web;
using HttpContext = Microsoft.AspNetCore.Http.HttpContext;

namespace GartaRix.AspNetCore.Authentication.Basic
{
    public class BasicAuthenticationHandler : BaseAuthenticationHandler<BasicAuthenticationOptions>
    {
        private readonly IBasicAuthenticationService _basicAuthenticator;

        public BasicAuthenticationHandler(IBasicAuthenticationService basicAuthenticator,
            IOptionsMonitor<BasicAuthenticationOptions> options, ILoggerFactory logger, UrlEncoder encoder,
            ISystemClock clock) : base(BasicAuthenticationDefaults.AuthenticationScheme, options, logger, encoder, clock)
        {
            _basicAuthenticator = basicAuthenticator ?? throw new ArgumentNullException(nameof(basicAuthenticator));
        }

        protected override async Task<IIdentity> AuthenticateAsync(HttpContext context,
            string base64EncodedAuthenticationParameter)
        {
            if (string.IsNullOrEmpty(base64EncodedAuthenticationParameter))
            {
                return null;
            }

            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(base64EncodedAuthenticationParameter);
            }
            catch (FormatException)
            {
                return null;
            }

            // Splits at the first colon only, so "user:pa:ss" gives the user "user" and the
            // password "pa:ss". Text with no colon gives one element and returns null.
            var authentication = Encoding.UTF8.GetString(bytes).Split(new[] { ':' }, 2);

            if (authentication.Length != 2)
            {
                return null;
            }

            return await _basicAuthenticator.AuthenticateAsync(context, authentication[0], authentication[1]);
        }

        protected override async Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            // Set before the base call so the header goes out with the challenge response. A null
            // Realm interpolates as realm="".
            Response.Headers["WWW-Authenticate"] = $@"Basic realm=""{Options.Realm}"", charset=""UTF-8""";

            await base.HandleChallengeAsync(properties);
        }
    }
}
