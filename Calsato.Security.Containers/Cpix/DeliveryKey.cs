using Calsato.Security.Containers.Common;
using System.Xml.Serialization;

namespace Calsato.Security.Containers.Cpix
{
    /// <summary>
    /// Contains the public key of the delivery key pair used to encrypt the document.
    /// <br />
    /// http://dashif.org/identifiers/content_protection/cpix/#deliverykey
    /// </summary>
    public sealed class DeliveryKey
    {
        /// <summary>
        /// The `X509Data` element holds the X509 Certificate that can be used to decrypt the `Secret`, or the public key of the delivery key pair.
        /// </summary>
        [XmlElement(Namespace = XmlNamespace.DigitalSignature)]
        public X509Data X509Data { get; set; }
    }
}
