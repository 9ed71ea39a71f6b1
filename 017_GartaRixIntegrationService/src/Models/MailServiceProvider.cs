/*
 * Describes a mail provider's connection details: name, domain, server, port, MailKit socket
 * option, authority and scopes. It can also load a list of providers from a JSON file.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GartaRix.Integration.Service.Models
{
    public class MailServiceProvider
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public MailKit.Security.SecureSocketOptions Options { get; set; }
        public string Authority { get; set; }
        public string[] Scopes { get; set; }

        /// <summary>
        /// Reads the whole file and deserializes it as a list. Any exception, such as a missing
        /// file or malformed JSON, is caught and null is returned, so callers must handle null.
        /// </summary>
        public static IList<MailServiceProvider> Load(string providerFile)
        {
            try
            {
                var json = File.ReadAllText(providerFile);
                return JsonConvert.DeserializeObject<List<MailServiceProvider>>(json);
            }
            catch 
            {
            }

            return null;
        }
    }
}
