/*
 * Holds one public key string. The class has no DataContract attribute.
 */
using System.Runtime.Serialization;

namespace GartaRix.Domain
{
    public class PublicKeyInfo
    {
        [DataMember]
        public string PublicKey { get; set; }
    }
}
