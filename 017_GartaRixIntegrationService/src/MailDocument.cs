/*
 * Builds and sends notification emails with MimeKit and MailKit: received faxes with their image
 * and optional analysis JSON attached, fax status replies, service alerts and free-form messages.
 * Each public Mail method loads an HTML template from the configured template folder, fills its
 * {placeholder} tokens, builds a matching plain-text body, and hands the message to SendMessage.
 * SendMessage opens a fresh SMTP connection for each message. It authenticates either with OAuth2
 * client credentials through MSAL, using a provider from a lazily loaded, process-wide list, or
 * with user and password. Stored credentials pass through the data protector first. Every method
 * catches its own exceptions, logs them and reports failure as false instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.DataProtection;
using MimeKit;
using MailKit.Security;
using MailKit.Net.Smtp;
using GartaRix.Client;
using GartaRix.Imaging;
using GartaRix.Integration.Service.Models;
using GartaRix.Integration.Service.Extensions;
using System.Text.RegularExpressions;
using Microsoft.Identity.Client;
using Newtonsoft.Json;

namespace GartaRix.Integration.Service
{
    public class MailDocument
    {
        private readonly ILogger _logger;
        private readonly Settings _settings;
        private readonly IDataProtector _protector;

        /// <summary>
        /// Provider list filled on the first OAuth2 send and shared by all instances; it is never
        /// reloaded, so edits to the providers file take effect only after a restart.
        /// </summary>
        private static IList<MailServiceProvider> _providers = null;

        /// <summary>
        /// The protector is used at send time to unprotect the stored client id, client secret,
        /// tenant id and password.
        /// </summary>
        public MailDocument(
            ILogger logger,
            Settings settings,
            IDataProtector protector)
        {
            _logger = logger;
            _settings = settings;
            _protector = protector;
        }

        /// <summary>
        /// Builds the received-fax notification for the address in notification.Path and returns
        /// true only when SendMessage succeeds; template, address or send errors are logged and
        /// give false.
        /// </summary>
        public async Task<bool> MailAsync(FaxReceive receive, Notification notification)
        {
            var result = false;

            try
            {
                var message = new MimeMessage();
                message.From.Add(MailboxAddress.Parse(_settings.Email.From));
                message.To.Add(MailboxAddress.Parse(notification.Path));

                // With no remote id the sender is just the calling number; otherwise both are
                // joined, e.g. RemoteId "R1" and CallingNumber "555" give "R1 / 555".
                string? sender = string.IsNullOrEmpty(receive.RemoteId) ? receive.CallingNumber : $"{receive.RemoteId} / {receive.CallingNumber}";
                string emailTemplate = await File.ReadAllTextAsync(Path.Combine(_settings.TemplatePath, "mail_receive.html"));
                string? htmlBody = emailTemplate;

                // Without insight results the insights block is cut from the template, from its
                // opening tag through the first closing div after it (6 is the length of
                // "</div>"), so that block must hold no nested div.
                var hasInsights = (receive?.AnalyzeFormResult?.AnalyzeResult?.InsightResults != null);
                if (!hasInsights)
                {
                    var locInsights = htmlBody.IndexOf("<div id=\"insights\"");
                    if(locInsights >= 0)
                    {
                        var locFin = htmlBody.IndexOf("</div>", locInsights);
                        htmlBody = htmlBody.Remove(locInsights, (locFin + 6) - locInsights);
                    }
                }

                // The results block is cut the same way when there are no document results.
                var hasResults = (receive?.AnalyzeFormResult?.AnalyzeResult?.DocumentResults != null);
                if (!hasResults)
                {
                    var locResults = htmlBody.IndexOf("<div id=\"results\"");
                    if (locResults >= 0)
                    {
                        var locFin = htmlBody.IndexOf("</div>", locResults);
                        htmlBody = htmlBody.Remove(locResults, (locFin + 6) - locResults);
                    }
                }

                // The template's title becomes the subject with {sender} filled in unencoded,
                // since subjects are plain text; a template without a title gets a fixed subject.
                string? title = GetHtmlTitle(htmlBody);
                if (!string.IsNullOrEmpty(title))
                {
                    message.Subject = title.Replace("{sender}", sender);
                }
                else
                {
                    message.Subject = $"DirectFax: New fax from {sender}";
                }

                var bodyBuilder = new BodyBuilder();

                var sbHtmlBody = new StringBuilder(htmlBody);

                // Every occurrence of each token is replaced; text from the fax is HTML-encoded,
                // while numbers and dates go in as they are. Dates are shown in the configured
                // default time zone with the "f" format (full date, short time).
                sbHtmlBody.Replace("{sender}", HtmlEncode(sender));
                sbHtmlBody.Replace("{jobid}", receive.JobId.ToString());
                sbHtmlBody.Replace("{remoteid}", HtmlEncode(receive.RemoteId));
                sbHtmlBody.Replace("{date}", $"{receive.ReceivedOn.ToLocalTimeZone(_settings.Defaults.TZ):f}");
                sbHtmlBody.Replace("{route}", HtmlEncode(receive.CalledNumber));
                sbHtmlBody.Replace("{pages}", receive.PagesReceived.ToString());
                sbHtmlBody.Replace("{duration}", receive.ConnectTime.ToConnectTime());
                sbHtmlBody.Replace("{year}", DateTime.Now.Year.ToString());


                // Each insight becomes one table row; if the template has no {insights} token, the
                // rows are dropped without notice.
                if (hasInsights)
                {
                    var sbInsights = new StringBuilder();
                    foreach (var data in receive.AnalyzeFormResult.AnalyzeResult.InsightResults)
                    {
                        sbInsights.Append($"<tr><td>{HtmlEncode(data.Result)}</td></tr>");
                    }

                    sbHtmlBody.Replace("{insights}", sbInsights.ToString());
                }



                // Only the first document result's fields are listed, one name and text row per
                // field.
                if (hasResults)
                {
                    var sbBody = new StringBuilder();
                    foreach (var field in receive.AnalyzeFormResult.AnalyzeResult.DocumentResults[0].Fields)
                    {
                        sbBody.Append($"<tr><td style=\"width:33%\"><td>{HtmlEncode(field.Name)}</td><td>{HtmlEncode(field.Text)}</td></tr>");
                    }
                    
                    sbHtmlBody.Replace("{results}", sbBody.ToString());
                }
                bodyBuilder.HtmlBody = sbHtmlBody.ToString();



                // The same builder is reused for the plain-text alternative, which carries the
                // values unencoded.
                sbHtmlBody.Clear();
                sbHtmlBody.Append($"You have received a new document/fax!\n\n");
                sbHtmlBody.Append($"Sender:           {sender}\n");
                sbHtmlBody.Append($"Received On:      {receive.ReceivedOn.ToLocalTimeZone(_settings.Defaults.TZ):f}\n");
                sbHtmlBody.Append($"Receiving Number: {receive.CalledNumber}\n");
                sbHtmlBody.Append($"Pages:            {receive.PagesReceived}\n");

                sbHtmlBody.Append($"Transmission:     {$"DirectFax, Duration: {receive.ConnectTime.ToConnectTime()}"}\n\n");
                sbHtmlBody.Append($"This message was delivered by GARTARIX™ Copyright © 2008-{DateTime.Now.Year}\n");
                bodyBuilder.TextBody = sbHtmlBody.ToString();
                

                string mimeType;
                string attachmentName;

                // The attachment type is chosen from the image bytes: PDF content is named
                // job-id.pdf, anything else is labeled TIFF and named job-id.tif.
                if (DocumentTools.IsPdf(receive.FaxImage))
                {
                    mimeType = "application/pdf";
                    attachmentName = $"{receive.JobId.ToString()}.pdf";
                }
                else
                {
                    mimeType = "image/tiff";
                    attachmentName = $"{receive.JobId.ToString()}.tif";
                }

                // The image bytes are wrapped in a memory stream and base64-encoded when the
                // message is written.
                var attachment = new MimePart(mimeType)
                {
                    Content = new MimeContent(new MemoryStream(receive.FaxImage), ContentEncoding.Default),
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                    ContentTransferEncoding = ContentEncoding.Base64,
                    FileName = attachmentName
                };

                // The multipart/mixed body holds the HTML/text alternatives first, then the fax
                // image, then the analysis JSON if there is one.
                var multipart = new Multipart("mixed");
                multipart.Add(bodyBuilder.ToMessageBody());
                multipart.Add(attachment);

                // The whole analysis result is serialized with Newtonsoft.Json and attached
                // whenever it exists, even if the insight and result blocks were cut from the
                // HTML.
                if (receive.AnalyzeFormResult != null)
                {
                    string jsonString = JsonConvert.SerializeObject(receive.AnalyzeFormResult);
                    multipart.Add(new MimePart("application/json")
                    {
                        Content = new MimeContent(new MemoryStream(jsonString.GetBytes()), ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = $"{receive.JobId.ToString()}.json"
                    });
                }

                message.Body = multipart;

                result = await SendMessage(message);
            }
            catch (Exception ex)
            {
                _logger?.LogError($"mail document exception: {ex.Message}");
            }

            return result;
        }


        /// <summary>
        /// Sends a fax delivery status reply. The configured condition filters it: Error sends only
        /// when FaxResult is nonzero, Success only when it is 0, and any other condition always
        /// sends. A filtered call returns true as if it had been sent.
        /// </summary>
        public async Task<bool> MailReplyAsync(FaxStatus status, string to, string subject, ServiceProperties? serviceProps = null)
        {
            var result = false;

            try
            {
                switch (_settings.Email.Condition)
                {
                    case NotificationCondition.Error:
                        if(status.FaxResult == 0) return true;
                        break;

                    case NotificationCondition.Success:
                        if (status.FaxResult != 0) return true;
                        break;
                }

                var message = new MimeMessage();
                message.From.Add(MailboxAddress.Parse(_settings.Email.From));
                message.To.Add(MailboxAddress.Parse(to));

                _logger.LogInformation($"sending email notification to: {to}");

                message.Subject = subject;


                string emailTemplate = await File.ReadAllTextAsync(Path.Combine(_settings.TemplatePath, "mail_reply.html"));
                string? body = emailTemplate;


                var sb = new StringBuilder(body);

                // FaxResult 0 means the fax was delivered; any other value appears in the title as
                // the error code. The title is inserted without HTML encoding.
                string title = status.FaxResult == 0L ? "Your fax was delivered successfully!" : $"Your fax failed with the following error: {status.FaxResult}";
                var bodyBuilder = new BodyBuilder();
                sb.Replace("{title}", title);
                sb.Replace("{number}", HtmlEncode(status.DialNumber));
                sb.Replace("{jobid}", status.JobId.ToString());
                sb.Replace("{remoteid}", HtmlEncode(status.RemoteId));
                sb.Replace("{date}", $"{status.CompletedOn.ToLocalTimeZone(_settings.Defaults.TZ):f}");
                sb.Replace("{pages}", status.PagesDelivered.ToString());
                sb.Replace("{duration}", status.ConnectTime.ToConnectTime());
                sb.Replace("{year}", DateTime.Now.Year.ToString());

                // Service parameters fill extra {key} tokens after the built-in ones, so a
                // parameter named like a built-in token finds nothing left to replace; the values
                // are inserted without HTML encoding.
                if (serviceProps?.Parameters?.Count > 0)
                {
                    foreach (var parameter in serviceProps.Parameters)
                        sb.Replace("{" + parameter.Key + "}", (string)parameter.Value);
                }

                bodyBuilder.HtmlBody = sb.ToString();
                sb.Clear();
                sb.Append($"{title}\n\n");
                sb.Append($"Dial Number:     {status.DialNumber}\n");
                sb.Append($"Completed On:    {status.CompletedOn.ToLocalTimeZone(_settings.Defaults.TZ):f}\n");
                sb.Append($"Pages Delivered: {status.PagesDelivered}\n");
                sb.Append($"Transmission:    {$"DirectFax, Duration: {status.ConnectTime.ToConnectTime()}"}\n\n");
                sb.Append($"This message was delivered by GARTARIX™ Copyright © 2008-{DateTime.Now.Year}\n");
                bodyBuilder.TextBody = sb.ToString();

                message.Body = bodyBuilder.ToMessageBody();

                result = await SendMessage(message);
            }
            catch (Exception ex)
            {
                _logger?.LogError($"mail document exception: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Sends a service alert to every address in the alert list; the exception may be null, and
        /// its fields then show "n/a".
        /// </summary>
        public async Task<bool> MailAlertAsync(ServiceAlertType alertType, string alertMessage, Exception exception)
        {
            var result = false;

            try
            {
                var message = new MimeMessage();
                message.From.Add(MailboxAddress.Parse(_settings.Email.From));

                // The comma-separated list is parsed entry by entry; one malformed entry throws,
                // the catch below logs it, and no alert is sent to anyone.
                var addressTokens = _settings.Alerts.EmailAddress.Split(',');
                foreach (var address in addressTokens)
                {
                    message.To.Add(MailboxAddress.Parse(address));
                }

                _logger.LogInformation($"sending alert notification to: {String.Join(", ", addressTokens)}");

                string emailTemplate = await File.ReadAllTextAsync(Path.Combine(_settings.TemplatePath, "mail_alert.html"));
                string? body = emailTemplate;

                // The template title supplies the subject pattern; the fallback uses doubled
                // braces so that the interpolated string yields the literal {alert:message} and
                // {alert:severity} tokens.
                string? title = GetHtmlTitle(body);
                if (string.IsNullOrEmpty(title))
                {
                    title = $"Alert: {{alert:message}} ({{alert:severity}})";
                }
               
                // The title is filled twice: an HTML-encoded copy for the body's {title} token and
                // a raw copy for the subject and the text part.
                string htmlTitle = title.Replace("{alert:message}", HtmlEncode(alertMessage));
                htmlTitle = htmlTitle.Replace("{alert:severity}", alertType.ToString());

                title = title.Replace("{alert:message}", alertMessage);
                title = title.Replace("{alert:severity}", alertType.ToString());
                message.Subject = title;

                var sbHtmlBody = new StringBuilder(body);
                var bodyBuilder = new BodyBuilder();

                // One UTC timestamp feeds the local date, the UTC date and the HTML year, so these
                // agree with each other.
                var datenow = DateTime.UtcNow;

                sbHtmlBody.Replace("{title}", htmlTitle);
                sbHtmlBody.Replace("{alert:date}", $"{datenow.ToLocalTimeZone(_settings.Defaults.TZ):f}");
                sbHtmlBody.Replace("{alert:utcdate}", $"{datenow.ToString("f")}");
                sbHtmlBody.Replace("{alert:message}", HtmlEncode(alertMessage));
                sbHtmlBody.Replace("{alert:severity}", alertType.ToString());
                // The exception details are the full ToString output, which includes the stack
                // trace and any inner exceptions.
                sbHtmlBody.Replace("{alert:exception-message}", HtmlEncode(exception?.Message ?? "n/a"));
                sbHtmlBody.Replace("{alert:exception-details}", HtmlEncode(exception?.ToString() ?? "n/a"));
                sbHtmlBody.Replace("{year}", $"{datenow.Year.ToString()}");
                bodyBuilder.HtmlBody = sbHtmlBody.ToString();
                sbHtmlBody.Clear();

                sbHtmlBody.Append($"{title}\n\n");
                sbHtmlBody.Append($"Severity:          {alertType}\n");
                sbHtmlBody.Append($"Message:           {alertMessage}\n");
                sbHtmlBody.Append($"Date:              {datenow.ToLocalTimeZone(_settings.Defaults.TZ):f}\n");
                sbHtmlBody.Append($"Exception:         {exception?.Message ?? "n/a"}\n");
                sbHtmlBody.Append($"Exception Details: {exception?.ToString() ?? "n/a"}\n");
                sbHtmlBody.Append($"This message was delivered by GARTARIX™ Copyright © 2008-{DateTime.Now.Year}\n");
                bodyBuilder.TextBody = sbHtmlBody.ToString();

                message.Body = bodyBuilder.ToMessageBody();

                result = await SendMessage(message);
            }
            catch (Exception ex)
            {
                _logger?.LogError($"mail alert exception: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Sends a free-form message. The body always goes as plain text, and it is also sent as
        /// the HTML alternative only if it contains an html, body or style tag;
        /// "&lt;p&gt;x&lt;/p&gt;" alone stays text only.
        /// </summary>
        public async Task<bool> MailToAsync(string to, string subject, string messageBody)
        {
            var result = false;

            try
            {
                var message = new MimeMessage();
                message.From.Add(MailboxAddress.Parse(_settings.Email.From));
                message.To.Add(MailboxAddress.Parse(to));

                message.Subject = subject;
                var bodyBuilder = new BodyBuilder();

                bodyBuilder.TextBody = messageBody;

                if (messageBody.Contains("<html>") || messageBody.Contains("<body>") || messageBody.Contains("<style>"))
                {
                    bodyBuilder.HtmlBody = messageBody;
                }

                message.Body = bodyBuilder.ToMessageBody();

                result = await SendMessage(message);
            }
            catch (Exception ex)
            {
                _logger?.LogError($"mail document exception: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Connects, authenticates, sends and disconnects on a new SMTP client for each message. It
        /// returns true after a clean send and logs and returns false on any failure. The using
        /// block disposes the client in both cases.
        /// </summary>
        public async Task<bool> SendMessage(MimeMessage message)
        {
            try
            {
                using (var client = new SmtpClient())
                {
                    // With AllowInvalid set, this callback accepts every server certificate.
                    if (_settings.Email.AllowInvalid)
                    {
                        client.ServerCertificateValidationCallback += (s, c, h, e) => true;
                    }

                    await client.ConnectAsync(_settings.Email.Server, _settings.Email.Port, _settings.Email.Options);

                    // For OAuth2, the client id and secret are unprotected and the authority is
                    // the provider's pattern with {id} replaced by the tenant id. The app-only
                    // token for the provider's scopes then authenticates User through the XOAUTH2
                    // mechanism.
                    if (_settings.Email.UseOAuth2)
                    {
                        var mailSystemProvider = GetMailProvider(_settings.Email.Server);

                        var app = ConfidentialClientApplicationBuilder
                            .Create(_protector.TryUnprotect(_settings.Email.ClientId))
                            .WithClientSecret(_protector.TryUnprotect(_settings.Email.ClientSecret))
                            .WithAuthority(new Uri(mailSystemProvider.Authority.Replace("{id}", _protector.TryUnprotect(_settings.Email.TenantId))), true)
                            .Build();

                        var result = await app.AcquireTokenForClient(mailSystemProvider.Scopes).ExecuteAsync();
                        var oauth2 = new SaslMechanismOAuth2(_settings.Email.User, result.AccessToken);
                        await client.AuthenticateAsync(oauth2);
                    }
                    else
                    {
                        // Login is attempted when either the user or the password is set; with
                        // neither set, the message is sent without authentication.
                        if (!String.IsNullOrEmpty(_settings.Email.User) || !String.IsNullOrEmpty(_settings.Email.Password))
                        {
                            await client.AuthenticateAsync(_settings.Email.User, _protector.TryUnprotect(_settings.Email.Password));
                        }
                    }
                    await client.SendAsync(message);
                    await client.DisconnectAsync(true);
                    return true;
                }
            }
            catch(Exception ex)
            {
                _logger?.LogError($"send message exception: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Converts any value to a string and HTML-encodes it; null becomes an empty string.
        /// </summary>
        private static string? HtmlEncode(object? value)
        {
            return System.Net.WebUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// Returns the trimmed text of the first title element, or an empty string when there is
        /// none. The match is case-sensitive and .+? stops at line breaks, so an upper-case TITLE
        /// tag or a title spanning lines also gives an empty string.
        /// </summary>
        private static string? GetHtmlTitle(string htmlText)
        {
            var match = Regex.Match(htmlText, @"<title>\s*(.+?)\s*</title>");
            if (!match.Success) return string.Empty;
            return match.Groups[1].Value;
        }

        /// <summary>
        /// Picks the provider whose Server exactly equals the configured server. If none matches,
        /// it builds a default entry with the Microsoft identity authority, with an {id} slot for
        /// the tenant, and the Office 365 default scope. The providers file is read once from the
        /// application folder; load errors are logged and give null.
        /// </summary>
        private MailServiceProvider GetMailProvider(string server)
        {
            try
            {
                if (_providers == null) _providers = MailServiceProvider.Load(Path.Combine(AppContext.BaseDirectory, "mailproviders.json"));
                var provider = _providers?.FirstOrDefault(x => x.Server == server );

                if (provider == null)
                {
                    provider = new MailServiceProvider
                    {
                        Server = server,
                        Authority = "https://login.microsoftonline.com/{id}/v2.0",
                        Scopes = new string[] { "https://outlook.office365.com/.default" }
                    };
                }

                return provider;
            }
            catch(Exception ex)
            {
                _logger?.LogError($"mail provider exception: {ex.Message}");
            }

            return null;
        }
    }
}
