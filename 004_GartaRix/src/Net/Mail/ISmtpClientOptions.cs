/*
 * Read-only view of SMTP settings: sender name and address, server host and port, login and
 * whether SSL is used. SmtpClientOptions is the settable class that implements it, so settings can
 * be built with setters and handed out as the interface.
 */
namespace GartaRix.Net.Mail
{
    public interface ISmtpClientOptions
    {
        string FromDisplayName { get; }
        string FromEmailAddress { get; }
        string Host { get; }
        string Username { get; }
        string Password { get; }
        int Port { get; }
        bool UseSsl { get; }
    }

    public class SmtpClientOptions : ISmtpClientOptions
    {
        public string FromDisplayName { get; set; }
        public string FromEmailAddress { get; set; }
        public string Host { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }
        public bool UseSsl { get; set; }
    }
}
