// 001: Basic and Bearer schemes, the pager view component through its embedded view, host initialization.
using System.Net;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using GartaRix;
using GartaRix.AspNetCore;
using GartaRix.AspNetCore.Authentication.Basic;
using GartaRix.AspNetCore.Authentication.Bearer;
using GartaRix.AspNetCore.Hosting;
using GartaRix.AspNetCore.ViewComponents;
using GartaRix.Collections;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Core.Tests;

/// <summary>
/// Basic succeeds only with the password "a:b", for any user name. Bearer succeeds only with the
/// token "tok", which yields the identity "device". Any other input returns a null identity, which
/// the endpoints answer with 401.
/// </summary>
public class UserService : IBasicAuthenticationService, IBearerAuthenticationService
{
    public Task<IIdentity> AuthenticateAsync(HttpContext context, string username, string password)
        => Task.FromResult<IIdentity>(password == "a:b" ? new GenericIdentity(username, "Basic") : null);

    public Task<IIdentity> AuthenticateAsync(HttpContext context, string token)
        => Task.FromResult<IIdentity>(token == "tok" ? new GenericIdentity("device", "Bearer") : null);
}

/// <summary>
/// Counts InitializeAsync calls; Interlocked keeps the count right even if runs overlap.
/// </summary>
public class Initializable : IAsyncInitializable
{
    public int Runs;
    public Task InitializeAsync(CancellationToken cancellationToken = default) { Interlocked.Increment(ref Runs); return Task.CompletedTask; }
}

/// <summary>
/// Starts one Kestrel host on a free loopback port, shared by every test in the class. It serves a
/// Basic endpoint, a Bearer endpoint and a pager endpoint.
/// </summary>
public sealed class WebHostFixture : IAsyncLifetime
{
    public IWebHost Host;
    public HttpClient Client;

    public async Task InitializeAsync()
    {
        // The test assembly is set as the application name, which MVC uses when looking for
        // application parts.
        Host = new WebHostBuilder()
            .UseKestrel()
            .UseUrls("http://127.0.0.1:0")
            .UseSetting(WebHostDefaults.ApplicationKey, typeof(WebHostFixture).Assembly.GetName().Name)
            .ConfigureServices(services =>
            {
                services.AddSingleton<Initializable>();
                // The same Initializable is registered twice as IAsyncInitializable. The pager
                // test expects Runs to be 2, so every registration is run, even when two resolve
                // to one instance.
                services.AddSingleton<IAsyncInitializable>(sp => sp.GetRequiredService<Initializable>());
                services.AddSingleton<IAsyncInitializable>(sp => sp.GetRequiredService<Initializable>());
                // Realm "fax" appears in the WWW-Authenticate challenge that the scheme test
                // checks.
                services.AddAuthentication().AddBasic<UserService>(configureOptions: o => o.Realm = "fax").AddBearer<UserService>();
                services.AddAuthorization();
                services.AddControllersWithViews()
                    .AddApplicationPart(typeof(PagerViewComponent).Assembly) // a Web SDK app finds it by itself
                    .AddRazorRuntimeCompilation(o => o.FileProviders.AddViewComponentsProvider());
            })
            .Configure(app => app.UseRouting().UseAuthentication().UseAuthorization().UseEndpoints(e =>
            {
                e.MapGet("/basic", (HttpContext c) => c.User.Identity.Name).RequireAuthorization(new AuthorizeAttribute { AuthenticationSchemes = "Basic" });
                e.MapGet("/bearer", (HttpContext c) => c.User.Identity.Name).RequireAuthorization(new AuthorizeAttribute { AuthenticationSchemes = "Bearer" });
                e.MapGet("/items", (HttpContext c, int page) =>
                {
                    // Page 3 at 10 items a page holds 20 to 29, because (3 - 1) * 10 = 20.
                    var items = new PagedList<int>(Enumerable.Range((page - 1) * 10, 10), totalCount: 45, page, pageSize: 10);
                    // totalPages rounds up: (45 + 10 - 1) / 10 = 5 pages for 45 items.
                    return new ViewComponentResult
                    {
                        ViewComponentName = "Pager",
                        Arguments = new { totalPages = (items.TotalCount + items.PageSize - 1) / items.PageSize, currentPage = items.CurrentPage, linkTemplate = "/items?page={page}", pagerSize = 1 },
                    }.ExecuteResultAsync(new ActionContext(c, c.GetRouteData(), new ActionDescriptor()));
                });
            }))
            .Build();
        // Initializables run before the server starts, so they have finished before any request is
        // served.
        await Host.RunInitializablesAsync();
        await Host.StartAsync();
        // Port 0 binds a free port; the real address is read back from the server features after
        // start.
        Client = new HttpClient { BaseAddress = new Uri(Host.ServerFeatures.Get<IServerAddressesFeature>().Addresses.First()) };
    }

    public async Task DisposeAsync()
    {
        Client.Dispose();
        await Host.StopAsync();
        Host.Dispose();
    }
}

public class AspNetCoreTests : IClassFixture<WebHostFixture>
{
    private readonly WebHostFixture _host;
    public AspNetCoreTests(WebHostFixture host) => _host = host;

    /// <summary>
    /// Base64 of the UTF-8 bytes, the form a Basic credential takes in the header.
    /// </summary>
    private static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

    [Theory]
    [InlineData("/basic", "Basic", "ann:a:b", HttpStatusCode.OK, "ann")]          // password keeps its colon
    [InlineData("/basic", "basic", "ann:a:b", HttpStatusCode.OK, "ann")]          // scheme name in any case
    [InlineData("/basic", "Basic", "ann:wrong", HttpStatusCode.Unauthorized, "")]
    [InlineData("/basic", "Basic", "no-colon", HttpStatusCode.Unauthorized, "")]
    [InlineData("/basic", "Basic", null, HttpStatusCode.Unauthorized, "")]        // not base64
    [InlineData("/basic", "Bearer", "tok", HttpStatusCode.Unauthorized, "")]      // other scheme's header
    [InlineData("/bearer", "Bearer", "tok", HttpStatusCode.OK, "device")]
    [InlineData("/bearer", "Bearer", "nope", HttpStatusCode.Unauthorized, "")]
    public async Task Schemes_authenticate_through_the_caller_service(string path, string scheme, string credentials, HttpStatusCode status, string user)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        // Only Basic credentials are Base64-encoded. A null credential becomes "!!!", which is not
        // valid Base64, to exercise the decoding failure. Other schemes send the text as is,
        // including "tok" sent as Bearer to the Basic endpoint.
        var parameter = scheme.Equals("basic", StringComparison.OrdinalIgnoreCase) ? (credentials is null ? "!!!" : B64(credentials)) : credentials;
        request.Headers.Authorization = new AuthenticationHeaderValue(scheme, parameter);
        var response = await _host.Client.SendAsync(request);
        Assert.Equal(status, response.StatusCode);
        // Unauthorized responses have an empty body, hence the expected empty user.
        Assert.Equal(user, await response.Content.ReadAsStringAsync());
        // Only the Basic endpoint's 401 is checked for the challenge, with its realm and charset.
        if (status == HttpStatusCode.Unauthorized && path == "/basic")
            Assert.Equal("Basic realm=\"fax\", charset=\"UTF-8\"", response.Headers.WwwAuthenticate.ToString());
    }

    [Fact]
    public async Task Pager_renders_through_the_embedded_view()
    {
        // Page 3 of 5 with pagerSize 1 should show page 3 as active, with links to pages 2 and 4
        // as previous and next.
        var html = await _host.Client.GetStringAsync("/items?page=3");
        Assert.Contains("href=\"/items?page=2\">&laquo;", html);
        Assert.Contains("<li class=\"page-item active\"><a class=\"page-link\" href=\"/items?page=3\">3</a>", html);
        Assert.Contains("href=\"/items?page=4\">&raquo;", html);
        Assert.DoesNotContain(">5</a>", html); // pagerSize 1 shows pages 2 to 4
        Assert.Equal(2, _host.Host.Services.GetRequiredService<Initializable>().Runs); // RunInitializablesAsync ran each registration
    }
}
