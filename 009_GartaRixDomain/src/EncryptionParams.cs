using System.Runtime.Serialization;

namespace GartaRix.Domain
{
    /// <summary>
    /// Not marked DataContract, so the serializer ignores the DataMember attributes and includes
    /// all public properties.
    /// </summary>
    public class EncryptionParams
    {
        /// <summary>
        /// Encryption enabled for the fax transmission
        /// </summary>
        [DataMember]
        public bool Enabled { get; set; }

        /// <summary>
        /// Encryption required for the fax transmission
        /// </summary>
        [DataMember]
        public bool Required { get; set; }

        /// <summary>
        /// Public key for the destination fax number
        /// </summary>
        [DataMember]
        public string PublicKey { get; set; }
    }
}
