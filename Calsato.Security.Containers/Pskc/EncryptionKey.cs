using Calsato.Security.Containers.Common;
using System.Xml.Serialization;

namespace Calsato.Security.Containers.Pskc
{
    /// <summary>
    /// Describes the sender’s encryption key and/or shares meta data of this key.
    /// <br />
    /// https://tools.ietf.org/html/rfc6030#section-2.6.2.1
    /// </summary>
    public sealed class EncryptionKey
    {
        /// <summary>
        /// The `X509Data` element holds the X509 Certificate that can be used to decrypt the `Secret`, or the public key of the delivery key pair.
        /// </summary>
        [XmlElement(Namespace = XmlNamespace.DigitalSignature)]
        public X509Data X509Data { get; set; }
    }
}
