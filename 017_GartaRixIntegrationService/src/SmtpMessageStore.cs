/*
 * Receives SMTP messages, copies each message's bytes into memory, and either saves them as an
 * .eml file in the first Send queue's folder or, when relaying is enabled, forwards recipients
 * outside the configured domains through an outbound provider. SaveAsync checks each recipient,
 * calls RelayMessage for foreign ones, and removes relayed and rejected recipients before saving.
 * RelayMessage picks a provider by the sender's domain and logs in with the session's credentials.
 */
using GartaRix.Integration.Service.Models;
using MailKit.Net.Smtp;
using MimeKit;
using SmtpServer;
using SmtpServer.Mail;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using System.Buffers;
using System.Linq;
using System.Net;
using System.Net.Security;
using DnsClient;
using DnsClient.Protocol;
using SmtpResponse = SmtpServer.Protocol.SmtpResponse;

namespace GartaRix.Integration.Service;

public class SmtpMessageStore : MessageStore
{
    private readonly ILogger _logger;
    private readonly Settings _settings;
    private readonly string _path;
    /// <summary>
    /// Read once from mailproviders.json beside the executable; entries are matched by Domain, and
    /// "*" is the fallback entry.
    /// </summary>
    private readonly IList<MailServiceProvider> _providers;

    public SmtpMessageStore(Settings settings, ILogger logger)
    {
        _settings = settings;
        _logger = logger;
        var queue = _settings.Queues.FirstOrDefault(x => x.Type == QueueType.Send);
        _path = queue.Path;
        _providers = MailServiceProvider.Load(Path.Combine(AppContext.BaseDirectory, "mailproviders.json"));
    }

    public override async Task<SmtpResponse> SaveAsync(
        ISessionContext context,
        IMessageTransaction transaction,
        ReadOnlySequence<byte> buffer,
        CancellationToken cancellationToken)
    {
        try
        {
            await using var stream = new MemoryStream();
            // Copies every segment of the possibly multi-segment buffer, so both relaying and the
            // file write see the whole message.
            var position = buffer.GetPosition(0);
            while (buffer.TryGet(ref position, out var memory))
                await stream.WriteAsync(memory, cancellationToken);
            _logger?.LogInformation("received mail message from: " + context.Properties["EndpointListener:RemoteEndPoint"]?.ToString());
            // Filtering runs only when EmailDomains is non-empty; otherwise the message is stored
            // for all recipients.
            if (_settings.SmtpServer.EmailDomains != null && _settings.SmtpServer.EmailDomains.Length > 0)
            {
                var rejects = new List<IMailbox>();
                var relayed = false;
                foreach (var to in transaction.To)
                {
                    var valid = _settings.SmtpServer.EmailDomains.Any(m => m.Equals(to.Host, StringComparison.InvariantCultureIgnoreCase));
                    if (!valid)
                    {
                        if (_settings.SmtpServer.RelayServer)
                        {
                            try
                            {
                                var relayTo = MailboxAddress.Parse(to.AsAddress());
                                var relayResponse = await RelayMessage(context, stream, relayTo);
                                // One failed relay ends the whole transaction with the relay's
                                // reply, even after earlier recipients were relayed.
                                if (relayResponse.ReplyCode != SmtpReplyCode.Ok)
                                    return relayResponse;
                                relayed = true;
                                // Relayed recipients are also removed from the transaction, so
                                // they are not delivered locally too.
                                rejects.Add(to);
                                continue;
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError("mail relay: " + ex.Message);
                                return SmtpResponse.TransactionFailed;
                            }
                        }
                        _logger.LogWarning($"message rejected: {to.User}@{to.Host}");
                        rejects.Add(to);
                    }
                }
                // Removal waits until after the loop because To is being enumerated inside it.
                if (rejects.Count > 0)
                {
                    foreach (var reject in rejects)
                        transaction.To.Remove(reject);
                    // With no recipients left, no file is written: the reply is Ok if anything was
                    // relayed and MailboxNameNotAllowed if all were rejected.
                    if (transaction.To.Count == 0)
                        return relayed ? SmtpResponse.Ok : SmtpResponse.MailboxNameNotAllowed;
                }
            }
            // The tick count roughly orders files by arrival; the GUID keeps names unique within
            // one tick.
            var filePath = Path.Combine(_path, $"{Environment.TickCount64}-{Guid.NewGuid():N}.eml");
            File.WriteAllBytes(filePath, stream.ToArray());
            return SmtpResponse.Ok;
        }
        catch (Exception ex)
        {
            _logger.LogError("mail message exception: " + ex.Message);
        }
        return SmtpResponse.TransactionFailed;
    }

    private async Task<SmtpResponse> RelayMessage(
        ISessionContext context,
        Stream stream,
        MailboxAddress toAddress)
    {
        _logger.LogInformation("forwarding message to: " + toAddress);
        // The relay sender is the authenticated user name, which must split on '@' into exactly
        // two parts.
        var sender = MailboxAddress.Parse(context.Authentication.User);
        var senderParts = sender.Address.Split('@');
        if (senderParts.Length != 2)
        {
            _logger.LogError("mail relay: invalid sender address");
            return SmtpResponse.AuthenticationRequired;
        }
        var provider = _providers.FirstOrDefault(p => p.Domain.Equals(senderParts[1], StringComparison.InvariantCultureIgnoreCase));
        // With no provider for the sender's domain, only a first MX host containing outlook.com
        // selects the "*" provider.
        if (provider == null)
        {
            var lookup = new LookupClient();
            var result = lookup.Query(senderParts[1], QueryType.MX);
            var mx = result.Answers.MxRecords().FirstOrDefault();
            var host = mx?.Exchange.Value;
            if (host != null && host.Contains("outlook.com"))
                provider = _providers.FirstOrDefault(p => p.Domain == "*");
        }
        if (provider == null)
        {
            _logger.LogError("mail relay: mail service provider unavailable");
            return SmtpResponse.MailboxUnavailable;
        }
        using var client = new SmtpClient();
        client.ServerCertificateValidationCallback = CertValidationCallback;
        client.Connect(provider.Server, provider.Port, provider.Options);
        try
        {
            // The password is the session's Authorization property, base64-decoded as UTF-8.
            client.Authenticate(context.Authentication.User,
                System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)context.Properties["Authorization"])));
        }
        catch (Exception ex)
        {
            _logger.LogError("mail relay authentication: " + ex.Message);
            return SmtpResponse.AuthenticationFailed;
        }
        // An earlier relay may already have read the stream, so it is rewound before parsing.
        stream.Seek(0, SeekOrigin.Begin);
        var message = await MimeMessage.LoadAsync(stream);
        // The relayed copy carries only the authenticated sender and this single recipient.
        message.From.Clear();
        message.To.Clear();
        message.From.Add(sender);
        message.To.Add(toAddress);
        await client.SendAsync(message);
        client.Disconnect(true);
        return SmtpResponse.Ok;
    }

    private static bool CertValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        // The provider's certificate is accepted only when no SSL policy errors were reported.
        return sslPolicyErrors == SslPolicyErrors.None;
    }
}
