using System.Xml.Serialization;

namespace Calsato.Security.Containers.Common
{
    /// <summary>
    /// The secret is held in the `EncryptedValue` element. In addition to this, the MAC of the encrypted value can be provided inside the ValueMAC element.<br />
    /// https://tools.ietf.org/html/draft-ietf-keyprov-pskc-labels-11#section-6.1.3
    /// </summary>
    public sealed class Secret
    {
        /// <summary>
        /// The encrypted value of the secret.
        /// </summary>
        [XmlElement]
        public EncryptedValue EncryptedValue { get; set; }

        /// <summary>
        /// The MAC of the encrypted value of the secret.
        /// </summary>
        [XmlElement("ValueMAC")]
        public byte[] ValueMac { get; set; }
    }
}
