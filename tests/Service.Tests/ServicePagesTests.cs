/*
 * Integration tests for the service's web pages and its IPP fax-out printer, each run against the
 * shared ServiceHost fixture. The page tests sign in with the seeded account and post forms
 * through ServiceHost helpers. They check redirects, rendered HTML or the saved settings file.
 * Because the account is shared, a test that changes the password sets it back afterwards. The
 * same class holds the raw IPP helpers that OutboundTests imports statically. IppAsync encodes a
 * request by hand, Status reads the response's status field, and Integer scans for a 4-byte
 * attribute value.
 */
using Xunit;
using System.Buffers.Binary;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;

namespace Service.Tests;

/// <summary>
/// The web pages and the IPP fax-out printer of the integration service, through
/// the running service.
/// </summary>
public class ServicePagesTests : IClassFixture<ServiceHost>
{
    // the sign-in the first start seeds (README)
    private const string User = "admin";
    /// <summary>
    /// Other tests sign in with this value, so any test that changes it must restore it.
    /// </summary>
    private const string Password = "password";

    private readonly ServiceHost _host;

    public ServicePagesTests(ServiceHost host)
    {
        _host = host;
    }

    [Fact]
    public async Task SignIn_RefusesWrongPassword_ThenShowsDashboard()
    {
        using var client = _host.CreateClient();

        // An unauthenticated request is redirected to the login page rather than answered.
        var anonymous = await client.GetAsync("/Routes/Index");
        Assert.Equal(HttpStatusCode.Redirect, anonymous.StatusCode);
        Assert.Contains("/Account/Login", anonymous.Headers.Location!.ToString());

        // A wrong password is answered with 200 and the form again, not a redirect; later tests
        // use this to tell failure from success.
        var refused = await ServiceHost.SignInAsync(client, User, "wrong-password");
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        Assert.Contains("Invalid user name or password.", await refused.Content.ReadAsStringAsync());

        // A correct sign-in redirects to the dashboard, which "/" also redirects to.
        var signedIn = await ServiceHost.SignInAsync(client, User, Password);
        Assert.Equal(HttpStatusCode.Redirect, signedIn.StatusCode);
        Assert.Equal("/Dashboard/Index", signedIn.Headers.Location!.ToString());

        var home = await client.GetAsync("/");
        Assert.Equal("/Dashboard/Index", home.Headers.Location!.ToString());

        var dashboard = await client.GetStringAsync("/Dashboard/Index");
        // The dashboard counts Outbox rows, and this assertion expects none.
        Assert.Contains("<th>Outbox items</th><td>0</td>", dashboard);
    }

    [Fact]
    public async Task Routes_AddEditDelete()
    {
        using var client = _host.CreateClient();
        await ServiceHost.SignInAsync(client, User, Password);

        // An empty OriginalId creates a new route; the edit below passes the existing Id as
        // OriginalId.
        var added = await ServiceHost.PostFormAsync(client, "/Routes/Create", "/Routes/Update",
            ("Id", "5551234"), ("Description", "Front desk"), ("Type", "0"), ("Path", "/tmp/front"),
            ("Format", "0"), ("Form", "0"), ("Enabled", "true"), ("OriginalId", ""));
        var addedHtml = await added.Content.ReadAsStringAsync();
        Assert.False(addedHtml.Contains("validation-summary-errors"), addedHtml);
        Assert.Contains("<td>Front desk</td>", await client.GetStringAsync("/Routes/Index"));

        // Changing Type to "1" with an address as Path makes the list show the route as Email.
        await ServiceHost.PostFormAsync(client, "/Routes/Get/5551234", "/Routes/Update",
            ("Id", "5551234"), ("Description", "Back office"), ("Type", "1"), ("Path", "fax@example.test"),
            ("Format", "1"), ("Form", "0"), ("Enabled", "false"), ("OriginalId", "5551234"));
        var edited = await client.GetStringAsync("/Routes/Index");
        Assert.Contains("<td>Back office</td>", edited);
        Assert.Contains("<td>Email</td>", edited);

        // After deletion the number no longer appears anywhere on the list page.
        await ServiceHost.PostFormAsync(client, "/Routes/Delete/5551234", "/Routes/Delete", ("Id", "5551234"));
        Assert.DoesNotContain("5551234", await client.GetStringAsync("/Routes/Index"));
    }

    [Fact]
    public async Task SettingsSave_StoresSecretsProtected_AndProfilePasswordChanges()
    {
        using var client = _host.CreateClient();
        await ServiceHost.SignInAsync(client, User, Password);

        await ServiceHost.PostFormAsync(client, "/Settings/Ldap", "/Settings/Ldap",
            ("Enabled", "false"), ("ServerUrl", "ldap://127.0.0.1:10389"), ("UseSSL", "false"), ("Domain", "example"),
            ("DN", "dc=example,dc=test"), ("User", "reader"), ("Password", "ldap-secret"),
            ("FaxAttribute", "facsimileTelephoneNumber"), ("MailAttribute", "mail"));

        var ldap = JsonNode.Parse(File.ReadAllText(_host.SettingsFile))!["Settings"]!["Ldap"]!;
        Assert.Equal("ldap://127.0.0.1:10389", (string)ldap["ServerUrl"]!);
        // The stored password must be non-empty and differ from the plain text, while the page
        // below still shows the plain value, so it is kept protected and recovered for display.
        var stored = (string)ldap["Password"]!;
        Assert.False(string.IsNullOrEmpty(stored));
        Assert.NotEqual("ldap-secret", stored);
        Assert.Contains("value=\"ldap-secret\"", await client.GetStringAsync("/Settings/Ldap"));

        await ServiceHost.PostFormAsync(client, "/Settings/Profile", "/Settings/Profile",
            ("User", User), ("Email", "admin@example.test"), ("Password", "changed-pass"), ("ConfirmPassword", "changed-pass"));
        // A separate client with no session confirms the change: the old password gets the refusal
        // page (200), and the new one gets a redirect.
        using (var other = _host.CreateClient())
        {
            Assert.Equal(HttpStatusCode.OK, (await ServiceHost.SignInAsync(other, User, Password)).StatusCode);
            Assert.Equal(HttpStatusCode.Redirect, (await ServiceHost.SignInAsync(other, User, "changed-pass")).StatusCode);
        }

        // back to the documented sign-in for the other tests
        await ServiceHost.PostFormAsync(client, "/Settings/Profile", "/Settings/Profile",
            ("User", User), ("Email", "admin@example.test"), ("Password", Password), ("ConfirmPassword", Password));
    }

    /// <summary>
    /// Each case signs in, loads one help page, and looks for text that page is expected to
    /// contain.
    /// </summary>
    [Theory]
    [InlineData("/Help/Index", "Help")]
    [InlineData("/Help/About", "Runtime Version")]
    [InlineData("/Help/ChangeLog", "Change log")]
    public async Task HelpPages(string page, string text)
    {
        using var client = _host.CreateClient();
        await ServiceHost.SignInAsync(client, User, Password);

        var response = await client.GetAsync(page);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(text, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task IppPrintJob_IsQueued_ThenCancelled()
    {
        using var client = _host.CreateClient();

        // A one-page PDF is accepted with status 0, and the response carries a job-id.
        var printed = await IppAsync(client, 0x0002, 1, ("phone", "tel:5551234"), OnePagePdf);
        Assert.Equal(0x0000, Status(printed));
        var jobId = Integer(printed, "job-id");

        // Status 0 with job-state 3 shows the new job is still pending.
        var queued = await IppAsync(client, 0x0009, 2, jobId: jobId);
        Assert.Equal(0x0000, Status(queued));
        Assert.Equal(3, Integer(queued, "job-state")); // pending

        // The job is cancelled with status 0, and the lookup that follows reports it as not found.
        Assert.Equal(0x0000, Status(await IppAsync(client, 0x0008, 3, jobId: jobId)));
        Assert.Equal(0x0406, Status(await IppAsync(client, 0x0009, 4, jobId: jobId))); // not found
    }

    // a one-page PDF, as print clients send documents
    internal static readonly byte[] OnePagePdf = Encoding.ASCII.GetBytes(
        "%PDF-1.4\n1 0 obj <</Type/Catalog/Pages 2 0 R>> endobj\n2 0 obj <</Type/Pages/Kids[3 0 R]/Count 1>> endobj\n" +
        "3 0 obj <</Type/Page/Parent 2 0 R/MediaBox[0 0 612 792]>> endobj\n" +
        "xref\n0 4\n0000000000 65535 f \n0000000009 00000 n \n0000000054 00000 n \n0000000105 00000 n \n" +
        "trailer <</Size 4/Root 1 0 R>>\nstartxref\n170\n%%EOF\n");

    /// <summary>
    /// Posts an IPP/1.1 request (RFC 8010) to ipp/faxout: operation attributes, an optional job
    /// attribute and document; returns the response bytes.
    /// </summary>
    internal static async Task<byte[]> IppAsync(HttpClient client, short operation, int requestId,
        (string Name, string Value)? jobAttribute = null, byte[]? document = null, int? jobId = null)
    {
        // The request is built in memory and posted as one application/ipp body.
        var s = new MemoryStream();
        // The 8-byte header plus the tag that opens the operation attributes. Only the low byte of
        // requestId is written, so ids must fit in 0 to 255.
        s.Write([0x01, 0x01, (byte)(operation >> 8), (byte)operation, 0, 0, 0, (byte)requestId, 0x01]);
        Attr(s, 0x47, "attributes-charset", Encoding.UTF8.GetBytes("utf-8"));
        Attr(s, 0x48, "attributes-natural-language", Encoding.UTF8.GetBytes("en"));
        Attr(s, 0x45, "printer-uri", Encoding.UTF8.GetBytes("ipp://127.0.0.1/ipp/faxout"));
        Attr(s, 0x42, "requesting-user-name", Encoding.UTF8.GetBytes("ann"));
        // On a little-endian machine, reversing the endianness makes BitConverter emit the job
        // id's four bytes in big-endian order.
        if (jobId != null)
            Attr(s, 0x21, "job-id", BitConverter.GetBytes(BinaryPrimitives.ReverseEndianness(jobId.Value)));
        // A job attribute is written only when given, after a byte of its own that starts its
        // group.
        if (jobAttribute is var (name, value))
        {
            s.WriteByte(0x02);
            Attr(s, 0x41, name, Encoding.UTF8.GetBytes(value));
        }
        // Ends the attributes; any document bytes follow directly as the request's data.
        s.WriteByte(0x03);
        if (document != null)
            s.Write(document);
        var content = new ByteArrayContent(s.ToArray());
        content.Headers.ContentType = new MediaTypeHeaderValue("application/ipp");
        var response = await client.PostAsync("/ipp/faxout", content);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsByteArrayAsync();
    }

    /// <summary>
    /// Writes the tag, then the name and the value, each preceded by a 2-byte big-endian length.
    /// </summary>
    private static void Attr(MemoryStream s, byte tag, string name, byte[] value)
    {
        var n = Encoding.UTF8.GetBytes(name);
        s.WriteByte(tag);
        s.WriteByte((byte)(n.Length >> 8)); s.WriteByte((byte)n.Length); s.Write(n);
        s.WriteByte((byte)(value.Length >> 8)); s.WriteByte((byte)value.Length); s.Write(value);
    }

    /// <summary>
    /// Bytes 2 and 3 of the response hold the status code, read big-endian.
    /// </summary>
    internal static int Status(byte[] response) => BinaryPrimitives.ReadInt16BigEndian(response.AsSpan(2));

    /// <summary>
    /// The value of the first 4-byte attribute of that name in the response.
    /// </summary>
    internal static int Integer(byte[] response, string name)
    {
        // Matches a 2-byte name length, the name bytes, and a value length of 4, then returns the
        // next four bytes as a big-endian integer.
        var n = Encoding.UTF8.GetBytes(name);
        // Scanning starts after the 9 bytes of header and group tag. For "job-id" (6 bytes), a
        // match at i reads the value from i+11 to i+14, so i+15 must not pass the end.
        for (var i = 9; i + 3 + n.Length + 6 <= response.Length; i++)
        {
            // The tag byte at i is never checked, so the first position where length, name and
            // value length line up wins.
            if (BinaryPrimitives.ReadInt16BigEndian(response.AsSpan(i + 1)) == n.Length
                && response.AsSpan(i + 3, n.Length).SequenceEqual(n)
                && BinaryPrimitives.ReadInt16BigEndian(response.AsSpan(i + 3 + n.Length)) == 4)
                return BinaryPrimitives.ReadInt32BigEndian(response.AsSpan(i + 5 + n.Length));
        }
        // Thrown when no 4-byte attribute with that name appears anywhere in the response.
        throw new KeyNotFoundException(name);
    }
}
