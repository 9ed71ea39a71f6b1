/*
 * Creates SMTP clients configured by the given options.
 */
namespace GartaRix.Net.Mail
{
    public interface ISmtpClientFactory
    {
        ISmtpClient CreateClient(ISmtpClientOptions options);
    }
}
