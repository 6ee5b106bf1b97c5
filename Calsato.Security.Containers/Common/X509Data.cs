using System.Xml.Serialization;

namespace Calsato.Security.Containers.Common
{
    /// <summary>
    /// The `X509Data` element holds the X509 Certificate that can be used to decrypt the `Secret`, or the public key of the delivery key pair.<br />
    /// https://www.w3.org/TR/xmldsig-core/#sec-X509Data
    /// <br />
    /// https://www.ietf.org/rfc/rfc3275.txt
    /// </summary>
    public sealed class X509Data
    {
        /// <summary>
        /// The X509 Certificate in base64 encoded.
        /// <br />
        /// Example: `<X509Certificate>MIIDkzCCAnsCBD+kKm...</X509Certificate>`
        /// <br />
        /// <br />
        /// https://www.w3.org/TR/xmldsig-core/#sec-X509Data
        /// </summary>
        [XmlElement]
        public byte[] X509Certificate { get; set; }
    }
}
