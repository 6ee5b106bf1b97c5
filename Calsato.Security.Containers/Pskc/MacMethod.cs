using Calsato.Security.Containers.Common;
using System.Xml.Serialization;

namespace Calsato.Security.Containers.Pskc
{
    /// <summary>
    /// The `MACMethod` element and the containing `MACKey` provide a way to share a symmetric key (`MACKey`) to verify the MAC that may be attached to the protected secret data.<br />
    /// https://tools.ietf.org/html/rfc6030#section-2.6.3
    /// </summary>
    public sealed class MacMethod
    {
        /// <summary>
        /// The HMAC algorithm.
        /// Calsato containers use only following algorithms as listed in Calsato.Security.Containers.Identifier. For others, feel free to leave a feature request.
        /// <br />
        /// Example: `http://www.w3.org/2001/04/xmldsig-more#hmac-sha512`
        /// <br />
        /// https://www.w3.org/TR/xmldsig-more/#sec-HMAC-SHA2
        /// </summary>
        [XmlAttribute]
        public string Algorithm { get; set; }

        /// <summary>
        /// Contains the encrypted HMAC key.
        /// <br />
        /// </summary>
        [XmlElement("MACKey")]
        public EncryptedValue MacKey { get; set; }
    }
}
