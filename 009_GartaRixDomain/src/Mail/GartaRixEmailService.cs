/*
 * Sends mail through an SMTP client built for each message from the current settings row.
 * SendEmailAsync first asks CreateClientAsync for a client, which loads settings via
 * GetCurrentMailSettingsQuery and maps them into SmtpClientOptions before the factory builds the
 * client; the message then goes out with the caller's recipients, cc and bcc.
 */
using GartaRix.Data;
using GartaRix.Net.Mail;

namespace GartaRix.Domain.Mail;

/// <summary>
/// Processes eFax related emails using system settings from the database
/// </summary>
internal class GartaRixEmailService : IGartaRixEmailService
{
    private readonly ISmtpClientFactory _smtpClientFactory;
    private readonly IAsyncRepository<MailSettings> _mailSettingsRepository;

    public GartaRixEmailService(ISmtpClientFactory smtpClientFactory, IAsyncRepository<MailSettings> mailSettingsRepository)
    {
        _smtpClientFactory = smtpClientFactory ?? throw new ArgumentNullException(nameof(smtpClientFactory));
        _mailSettingsRepository = mailSettingsRepository ?? throw new ArgumentNullException(nameof(mailSettingsRepository));
    }

    public async Task SendEmailAsync(string to, string subject, string body, bool isBodyHtml = false, string? from = null, string? cc = null, string? bcc = null)
    {
        // A caller's from address overrides the stored management address, but no display name is
        // passed, so the name here comes from settings.
        var smtpClient = await CreateClientAsync(from);

        await smtpClient.SendMailAsync(
            to,
            subject,
            body,
            isBodyHtml,
            cc,
            bcc);
    }

    private async Task<ISmtpClient> CreateClientAsync(string? from = null, string? fromDisplayName = null)
    {
        // get the settings
        var settings = await _mailSettingsRepository.QueryOneAsync(new GetCurrentMailSettingsQuery());

        // Null-coalescing keeps caller values first and falls back to the settings row.
        var options = new SmtpClientOptions
        {
            FromDisplayName = fromDisplayName ?? settings.ManagementAlertFromName,
            FromEmailAddress = from ?? settings.ManagementEmailAddress,
            Host = settings.Host,
            Username = settings.Username,
            Password = settings.Password,
            Port = settings.Port,
            UseSsl = settings.UseSsl
        };

        return _smtpClientFactory.CreateClient(options);
    }

}
