using System.IO;

namespace GartaRix.Net.Mail
{
    public class MailAttachment
    {
        public string FileName { get; set; }

        public Stream Content { get; set; }
    }
}
