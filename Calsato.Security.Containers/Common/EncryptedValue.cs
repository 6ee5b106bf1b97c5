using System.Xml.Serialization;

namespace Calsato.Security.Containers.Common
{
    /// <summary>
    /// The `EncryptedValue` element holds the encrypted varient of a secret.<br />
    /// https://tools.ietf.org/html/draft-ietf-keyprov-pskc-labels-11#section-6.1.3
    /// </summary>
    public sealed class EncryptedValue
    {
        /// <summary>
        /// Encryption method that has been applied to the `CipherValue`.
        /// <br />
        /// Example: `<EncryptionMethod Algorithm="http://www.w3.org/2001/04/xmlenc#aes256-cbc" />`
        /// </summary>
        [XmlElement(Namespace = XmlNamespace.Encryption)]
        public EncryptionMethod EncryptionMethod { get; set; }

        /// <summary>
        /// The encrypted value.<br />
        /// https://www.w3.org/TR/xmlenc-core1/#sec-The-CipherData-Element
        /// </summary>
        [XmlElement(Namespace = XmlNamespace.Encryption)]
        public CipherData CipherData { get; set; }
    }
}
