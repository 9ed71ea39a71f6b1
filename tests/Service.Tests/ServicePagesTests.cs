using Xunit;
using System.Net;
using System.Text.Json.Nodes;

namespace Service.Tests;

/// <summary>
/// The web pages of the integration service (jobs S1-S4) through the running service.
/// </summary>
public class ServicePagesTests : IClassFixture<ServiceHost>
{
    // the sign-in the first start seeds (README)
    private const string User = "admin";
    private const string Password = "password";

    private readonly ServiceHost _host;

    public ServicePagesTests(ServiceHost host)
    {
        _host = host;
    }

    [Fact]
    public async Task S1_SignIn_RefusesWrongPassword_ThenShowsDashboard()
    {
        using var client = _host.CreateClient();

        var anonymous = await client.GetAsync("/Routes/Index");
        Assert.Equal(HttpStatusCode.Redirect, anonymous.StatusCode);
        Assert.Contains("/Account/Login", anonymous.Headers.Location!.ToString());

        var refused = await ServiceHost.SignInAsync(client, User, "wrong-password");
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        Assert.Contains("Invalid user name or password.", await refused.Content.ReadAsStringAsync());

        var signedIn = await ServiceHost.SignInAsync(client, User, Password);
        Assert.Equal(HttpStatusCode.Redirect, signedIn.StatusCode);
        Assert.Equal("/Dashboard/Index", signedIn.Headers.Location!.ToString());

        var home = await client.GetAsync("/");
        Assert.Equal("/Dashboard/Index", home.Headers.Location!.ToString());

        var dashboard = await client.GetStringAsync("/Dashboard/Index");
        Assert.Contains("<th>Outbox items</th><td>0</td>", dashboard);
    }

    [Fact]
    public async Task S2_Routes_AddEditDelete()
    {
        using var client = _host.CreateClient();
        await ServiceHost.SignInAsync(client, User, Password);

        var added = await ServiceHost.PostFormAsync(client, "/Routes/Create", "/Routes/Update",
            ("Id", "5551234"), ("Description", "Front desk"), ("Type", "0"), ("Path", "/tmp/front"),
            ("Format", "0"), ("Form", "0"), ("Enabled", "true"), ("OriginalId", ""));
        var addedHtml = await added.Content.ReadAsStringAsync();
        Assert.False(addedHtml.Contains("validation-summary-errors"), addedHtml);
        Assert.Contains("<td>Front desk</td>", await client.GetStringAsync("/Routes/Index"));

        await ServiceHost.PostFormAsync(client, "/Routes/Get/5551234", "/Routes/Update",
            ("Id", "5551234"), ("Description", "Back office"), ("Type", "1"), ("Path", "fax@example.test"),
            ("Format", "1"), ("Form", "0"), ("Enabled", "false"), ("OriginalId", "5551234"));
        var edited = await client.GetStringAsync("/Routes/Index");
        Assert.Contains("<td>Back office</td>", edited);
        Assert.Contains("<td>Email</td>", edited);

        await ServiceHost.PostFormAsync(client, "/Routes/Delete/5551234", "/Routes/Delete", ("Id", "5551234"));
        Assert.DoesNotContain("5551234", await client.GetStringAsync("/Routes/Index"));
    }

    [Fact]
    public async Task S3_SettingsSave_StoresSecretsProtected_AndProfilePasswordChanges()
    {
        using var client = _host.CreateClient();
        await ServiceHost.SignInAsync(client, User, Password);

        await ServiceHost.PostFormAsync(client, "/Settings/Ldap", "/Settings/Ldap",
            ("Enabled", "false"), ("ServerUrl", "ldap://127.0.0.1:10389"), ("UseSSL", "false"), ("Domain", "example"),
            ("DN", "dc=example,dc=test"), ("User", "reader"), ("Password", "ldap-secret"),
            ("FaxAttribute", "facsimileTelephoneNumber"), ("MailAttribute", "mail"));

        var ldap = JsonNode.Parse(File.ReadAllText(_host.SettingsFile))!["Settings"]!["Ldap"]!;
        Assert.Equal("ldap://127.0.0.1:10389", (string)ldap["ServerUrl"]!);
        var stored = (string)ldap["Password"]!;
        Assert.False(string.IsNullOrEmpty(stored));
        Assert.NotEqual("ldap-secret", stored);
        Assert.Contains("value=\"ldap-secret\"", await client.GetStringAsync("/Settings/Ldap"));

        await ServiceHost.PostFormAsync(client, "/Settings/Profile", "/Settings/Profile",
            ("User", User), ("Email", "admin@example.test"), ("Password", "changed-pass"), ("ConfirmPassword", "changed-pass"));
        using (var other = _host.CreateClient())
        {
            Assert.Equal(HttpStatusCode.OK, (await ServiceHost.SignInAsync(other, User, Password)).StatusCode);
            Assert.Equal(HttpStatusCode.Redirect, (await ServiceHost.SignInAsync(other, User, "changed-pass")).StatusCode);
        }

        // back to the documented sign-in for the other tests
        await ServiceHost.PostFormAsync(client, "/Settings/Profile", "/Settings/Profile",
            ("User", User), ("Email", "admin@example.test"), ("Password", Password), ("ConfirmPassword", Password));
    }

    [Theory]
    [InlineData("/Help/Index", "Help")]
    [InlineData("/Help/About", "Runtime Version")]
    [InlineData("/Help/ChangeLog", "Change log")]
    public async Task S4_HelpPages(string page, string text)
    {
        using var client = _host.CreateClient();
        await ServiceHost.SignInAsync(client, User, Password);

        var response = await client.GetAsync(page);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(text, await response.Content.ReadAsStringAsync());
    }
}
