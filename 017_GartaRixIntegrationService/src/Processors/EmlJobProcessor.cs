/*
 * Turns a MIME email into a fax job. The local parts of the To addresses become dial numbers,
 * attachments are decoded to files beside the job file, and the subject and plain-text body fill a
 * cover page. The sender is stored as a mailto endpoint with the subject. The tag comes from a
 * configured header, falling back to the Message-ID. After sending, CreateStatusAsync reads that
 * endpoint and subject back and has MailDocument mail a reply, returning false for outbox items
 * that carry no service properties.
 */
using GartaRix.Client;
using GartaRix.Imaging.Pdf;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using MimeKit;
using MimeKit.Text;
using System.Text;

namespace GartaRix.Integration.Service.Processors;

/// <summary>
/// A job processor used to read SMTP/POP3 email files.
/// </summary>
/// <remarks>
/// Supports EML and MSG (future) email folder types. Both are MIME text and can be parsed using MimeKit library.
/// </remarks>
public class EmlJobProcessor : IJobProcessor
{
    public string Name => "Email/Message (SMTP)";

    public string Type => "Eml";

    public bool ServiceOnly => true;

    public bool EmailNotify => false;

    public string[] FileExtensions => new[] { "eml", "msg" };

    private readonly ILogger _logger;
    private readonly Settings _settings;
    private readonly IDataProtector _protector;
    /// <summary>
    /// Null when no SMTP tag header name is configured, which turns off the header lookup in
    /// ParseJobFile.
    /// </summary>
    private readonly string? _tag;

    public EmlJobProcessor(ILogger logger, Settings settings, IDataProtector protector)
    {
        _logger = logger;
        _settings = settings;
        _protector = protector;
        _tag = string.IsNullOrEmpty(settings.SmtpServer.Tag) ? null : settings.SmtpServer.Tag;
    }

    public bool IsValidJobFile(string text)
    {
        try
        {
            // All three header names must appear somewhere in the text, compared
            // case-insensitively.
            if (text.Contains("mime-version:", StringComparison.InvariantCultureIgnoreCase) &&
                text.Contains("to:", StringComparison.InvariantCultureIgnoreCase) &&
                text.Contains("from:", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
        }
        catch
        {
            // dump invalid
        }
        return false;
    }

    public JobInfo ParseJobFile(Stream stream, string jobFile)
    {
        JobInfo jobInfo = new JobInfo();
        try
        {
            MimeMessage mm = MimeMessage.Load(stream);

            // this supports incoming "Forwarded" messages, complete with forwarded To/From (reply will be sent to the original source)
            string? forwardedMessage = null;
            // For an attached message/rfc822 part, the outer text body is kept as forwardedMessage
            // and the inner message replaces mm. Sender, recipients, subject and attachments then
            // come from the forwarded message. The loop walks the original body parts, so the last
            // such part wins.
            foreach (MimeEntity entity in mm.BodyParts)
            {
                if (entity.ContentType.MimeType == "message/rfc822")
                {
                    forwardedMessage = mm.TextBody;
                    mm = ((MessagePart)entity).Message;
                }
            }

            // Only the first From mailbox becomes the reply endpoint, and with no From mailbox
            // ServiceProperties stays unset.
            var sp = mm.From.Mailboxes.FirstOrDefault();
            if (sp != null)
            {
                jobInfo.ServiceProperties = new ServiceProperties
                {
                    Service = "Mail",
                    Endpoints = new List<ServiceProperties.Endpoint>
                    {
                        new ServiceProperties.Endpoint
                        {
                            // The subject is saved here so CreateStatusAsync can build the reply
                            // subject from it.
                            Method = "mailto", Url = sp.ToString(), Parameters = new Dictionary<string, object?>
                            {
                                { "subject", mm.Subject }
                            }
                        }
                    }.ToArray()
                };
            }

            foreach (var to in mm.To.Mailboxes)
            {
                // Only the text before "@" is kept, so "5551234@host" gives dial number "5551234".
                var host = to.Address.Split('@');
                jobInfo.Recipients.Add(new Recipient { DialNumber = host[0], Name = to.Name });
            }

            if (_tag != null)
            {
                // The configured header name matches case-insensitively and the first match wins.
                // A missing header leaves Tag null, which triggers the Message-ID fallback.
                var hdr = mm.Headers.FirstOrDefault(h =>
                {
                    return h.Field.Equals(_tag, StringComparison.InvariantCultureIgnoreCase);
                });
                jobInfo.Tag = hdr?.Value;
            }

            if (jobInfo.Tag == null && !string.IsNullOrEmpty(mm.MessageId))
            {
                // A Message-ID longer than 64 characters keeps only its part before "@" before
                // Limit(64). Shorter ones are used whole.
                if (mm.MessageId.Length > 64)
                {
                    var host = mm.MessageId.Split('@');
                    jobInfo.Tag = host[0].Limit(64);
                }
                else
                {
                    jobInfo.Tag = mm.MessageId;
                }
            }
            // Runs for every source, including the configured header value.
            jobInfo.Tag = jobInfo.Tag.Limit(64);

            var tempPath = Path.GetDirectoryName(jobFile)!;
            // A cover page is added only when both the subject and the plain-text body are
            // non-empty.
            if (!string.IsNullOrEmpty(mm.Subject) && !string.IsNullOrEmpty(mm.TextBody))
            {
                // handling of message body text is iffy: body.Text vs body.Html
                jobInfo.CoverPage = Tools.GetDefaultCoverPage(_settings, useBackup: true);
                jobInfo.CoverPageModel = new CoverPageModel
                {
                    Subject = mm.Subject,
                    Message = mm.TextBody,
                    SenderName = sp.Name
                };

                if (!string.IsNullOrEmpty(forwardedMessage))
                {
                    // The forwarding mail's own text follows the forwarded body after a newline.
                    jobInfo.CoverPageModel.Message += "\n" + forwardedMessage;
                }
            }

            foreach (var attachment in mm.Attachments)
            {
                // The name comes from Content-Disposition, else from the MimePart. GetFileName
                // drops any directory parts so the file lands in the job file's folder.
                var fileName = Path.GetFileName(attachment.ContentDisposition?.FileName ?? ((MimePart)attachment).FileName);
                var tempFile = Tools.UniqueFile(Path.Combine(tempPath, fileName));
                using (MemoryStream ms = new MemoryStream())
                {
                    // MimePart content is decoded from its transfer encoding. Other entities, such
                    // as attached messages, are written without their headers.
                    if (attachment is MimePart part)
                        part.Content?.DecodeTo(ms);
                    else
                        attachment.WriteTo(ms, contentOnly: true);
                    stream.Flush();
                    var result = ms.ToArray();
                    File.WriteAllBytes(tempFile, result);
                    // Each decoded file becomes an attachment flagged for deletion after the job.
                    jobInfo.Attachments.Add(new Attachment { FileName = tempFile, DeleteWhenDone = true });
                }
            }
        }
        catch (Exception ex)
        {
            // The error is logged and whatever was parsed up to that point is still returned.
            _logger.LogError("email parse failed: " + ex.Message);
        }
        return jobInfo;
    }

    /// <summary>
    /// Replies are sent only through CreateStatusAsync, so this synchronous path always returns
    /// false.
    /// </summary>
    public bool CreateStatusFile(FaxStatus status, Outbox item, ServiceProperties serviceProps, string outputFile)
    {
        // handled in CreateStatusAsync()
        return false;
    }

    public async Task<bool> CreateStatusAsync(FaxStatus status, Outbox item, ServiceProperties serviceProps, string outputFile)
    {
        if (string.IsNullOrEmpty(item.ServiceProperties))
        {
            return false; // not handled by service
        }

        try
        {
            // Only the first endpoint is used. A missing "subject" key throws, is logged, and
            // gives false.
            var ep = serviceProps.Endpoints[0];
            var subject = (string?)ep.Parameters["subject"] ?? string.Empty;
            // "Invoice" becomes "RE: Invoice", while "Re: Invoice" stays unchanged.
            if (!subject.StartsWith("re:", StringComparison.InvariantCultureIgnoreCase))
            {
                subject = $"RE: {subject}";
            }

            var md = new MailDocument(_logger, _settings, _protector);
            return await md.MailReplyAsync(status, ep.Url, subject);
        }
        catch (Exception ex)
        {
            _logger.LogError("email status: " + ex.Message);
        }
        return false;
    }

    public bool CreateReceiveFile(FaxReceive receive, string outputFile, bool dataFile = true)
    {
        return false;
    }
}
