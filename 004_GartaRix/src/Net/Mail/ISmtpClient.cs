/*
 * Contract for sending mail. The overloads take a string or stream body, an optional explicit
 * sender with display name, optional cc, bcc and encoding, and, for string bodies only,
 * attachments; another overload sends a prepared EML message.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Net.Mail
{
    public interface ISmtpClient
    {
        /// <summary>
        /// Overloads without a from parameter leave the sender to the implementation.
        /// </summary>
        Task SendMailAsync(string to, string subject, string body, bool isBodyHtml = false, string cc = null, string bcc = null, Encoding encoding = null, IEnumerable<MailAttachment> attachments = null, CancellationToken cancellationToken = default(CancellationToken));

        Task SendMailAsync(string to, string subject, System.IO.Stream body, bool isBodyHtml = false, string cc = null, string bcc = null, Encoding encoding = null, CancellationToken cancellationToken = default);

        Task SendMailAsync(string from, string to, string subject, string body, bool isBodyHtml = false, string cc = null, string bcc = null, Encoding encoding = null, string fromDisplayName = null, IEnumerable<MailAttachment> attachments = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Stream-body overloads take no attachments.
        /// </summary>
        Task SendMailAsync(string from, string to, string subject, Stream body, bool isBodyHtml = false, string cc = null, string bcc = null, Encoding encoding = null, string fromDisplayName = null, CancellationToken cancellationToken = default);

        Task SendMailAsync(IEmlMessage emlMessage, CancellationToken cancellationToken = default(CancellationToken));
    }
}
