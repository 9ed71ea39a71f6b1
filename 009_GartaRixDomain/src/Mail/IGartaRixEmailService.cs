/*
 * Sends one email; the body can be HTML, and from, cc and bcc default to null.
 */
using System.Threading.Tasks;

namespace GartaRix.Domain.Mail
{
    public interface IGartaRixEmailService
    {
        Task SendEmailAsync(string to, string subject, string body, bool isBodyHtml = false, string from = default, string cc = default, string bcc = default);
    }
}
