/*
 * Looks up a directory user whose fax attribute ends with the given digits and turns the first
 * match's mail address into an enabled email route. SearchAsync reads the LDAP settings, runs the
 * stored password through the data protector, binds, then searches the subtree under the
 * configured DN. The route's attachment format comes from the first receive queue in settings, or
 * the enum default when there is none. Errors are caught and written to the console, so a failure
 * before the route is built looks the same to callers as finding no match; the connection is
 * disposed on every path.
 */
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading.Tasks;
using System.DirectoryServices.Protocols;
using System;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using Route = GartaRix.Integration.Service.Models.Route;

namespace GartaRix.Integration.Service;

public class LdapSearcher
{
    private readonly ILogger _logger;
    private readonly Settings _settings;
    private readonly IDataProtector _protector;
    public LdapSearcher(ILogger logger, Settings settings, IDataProtector protector)
    {
        _logger = logger;
        _settings = settings;
        _protector = protector;
    }
    public async Task<Route?> SearchAsync(string routeDigits)
    {
        LdapConnection? conn = null;
        Route? route = null;
        try
        {
            // Returns null without contacting any server when the digits, server URL or domain are
            // missing.
            if (string.IsNullOrEmpty(routeDigits) ||
                string.IsNullOrEmpty(_settings.Ldap.ServerUrl) ||
                string.IsNullOrEmpty(_settings.Ldap.Domain))
            {
                return null;
            }

            // Empty settings fall back to the standard attribute names for fax number and mail.
            var faxAttr = string.IsNullOrEmpty(_settings.Ldap.FaxAttribute)
                ? "facsimileTelephoneNumber"
                : _settings.Ldap.FaxAttribute;
            
            var mailAttr = string.IsNullOrEmpty(_settings.Ldap.MailAttribute)
                ? "mail"
                : _settings.Ldap.MailAttribute;
                
            // The user is given in user@domain form, and the stored password goes through the
            // protector's TryUnprotect extension before use.
            var credential = new NetworkCredential(
                _settings.Ldap.User + "@" + _settings.Ldap.Domain,
                _protector.TryUnprotect(_settings.Ldap.Password));
                
            // The identifier takes a host or host:port, so a URL (ldap://host:port) gives its host
            // and port.
            var server = Uri.TryCreate(_settings.Ldap.ServerUrl, UriKind.Absolute, out var url) && url.Host.Length > 0
                ? url.Host + (url.Port > 0 ? ":" + url.Port : "")
                : _settings.Ldap.ServerUrl;
            // A bare "dc1:389" parses as an absolute URI with scheme "dc1" and an empty host, so
            // the host check passes that string through unchanged.
            var identifier = new LdapDirectoryIdentifier(server);
            conn = new LdapConnection(identifier, credential);

            // When SSL is required it is set on every platform and a failure stops the search;
            // otherwise the option is set only on Windows and a failure setting it is ignored.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    conn.SessionOptions.SecureSocketLayer = _settings.Ldap.UseSSL;
                }
                catch when (!_settings.Ldap.UseSSL) { }
            }
            else
            {
                // Off Windows only a simple bind takes explicit credentials.
                conn.AuthType = AuthType.Basic;
                conn.SessionOptions.ProtocolVersion = 3;
                if (_settings.Ldap.UseSSL)
                    conn.SessionOptions.SecureSocketLayer = true;
            }

            // A failed bind throws into the catch below, so no search is sent on an unbound
            // connection.
            conn.Bind();

            // The leading * makes this a suffix match, so digits "1234" match any fax value ending
            // in 1234; the digits are escaped so a * or parenthesis in them cannot widen or break
            // the filter. Only cn and the mail attribute are requested.
            var request = new SearchRequest(
                _settings.Ldap.DN,
                $"(&(objectCategory=User)(objectClass=person)({faxAttr}=*{EscapeFilterValue(routeDigits)}))",
                SearchScope.Subtree,
                new[] { "cn", mailAttr }
            );

            if (await conn.SendRequestAsync(request) is SearchResponse res && res.Entries.Count > 0)
            {
                // With several matches only the first entry, in the order the server returned
                // them, is used.
                var entry = res.Entries[0];
                var mail = entry.GetPropertyValue(mailAttr);
                if (!string.IsNullOrEmpty(mail))
                {
                    var receiveQueue = _settings.Queues.FirstOrDefault(x => x.Type == QueueType.Receive);
                    route = new Route
                    {
                        Enabled = true,
                        Type = NotificationType.Email,
                        Path = mail,
                        Format = (PrintFormat?)receiveQueue?.AttachmentFormat ?? default(PrintFormat)
                    };
                    _logger.LogInformation("ldap route found: cn=" + entry.GetPropertyValue("cn") + ",mail=" + mail);
                }
                else
                {
                    _logger.LogWarning("ldap route found, but missing email address");
                }
            }
        }
        catch (Exception ex)
        {
            // Errors go to the console, not to the logger used elsewhere in this class.
            Console.WriteLine("ldap error: " + ex.Message);
        }
        finally
        {
            conn?.Dispose();
        }
        return route;
    }

    /// <summary>
    /// Replaces backslash, asterisk, parentheses and NUL with their \xx hex escapes and copies
    /// every other character as is, so "12*" becomes "12\2a".
    /// </summary>
    private static string EscapeFilterValue(string value)
    {
        var sb = new StringBuilder();
        foreach (var ch in value)
        {
            switch (ch)
            {
                case '\\':
                    sb.Append("\\5c");
                    break;
                case '*':
                    sb.Append("\\2a");
                    break;
                case '(':
                    sb.Append("\\28");
                    break;
                case ')':
                    sb.Append("\\29");
                    break;
                case '\0':
                    sb.Append("\\00");
                    break;
                default:
                    sb.Append(ch);
                    break;
            }
        }
        return sb.ToString();
    }
}
