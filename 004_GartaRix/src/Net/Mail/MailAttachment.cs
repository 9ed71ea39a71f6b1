namespace GartaRix.Net.Mail
{
    /// <summary>
    /// Named by ISmtpClient's attachment parameters; no caller makes or reads one.
    /// </summary>
    public class MailAttachment
    {
    }
}
