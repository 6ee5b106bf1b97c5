using Calsato.Security.Containers.Common;
using System.Xml.Serialization;

namespace Calsato.Security.Containers.Cpix
{
    /// <summary>
    /// Contains an encrypted HMAC key.<br />
    /// http://dashif.org/identifiers/content_protection/cpix/#mackey
    /// </summary>
    public sealed class MacKey
    {
        /// <summary>
        /// HMAC Algorithm: should be `http://www.w3.org/2001/04/xmldsig-more#hmac-sha512`
        /// <br />
        /// Calsato containers use only following algorithms as listed in Calsato.Security.Containers.Identifier. For others, feel free to leave a feature request.
        /// </summary>
        [XmlAttribute]
        public string Algorithm { get; set; }

        /// <summary>
        /// Contains the encrypted HMAC key.
        /// </summary>
        [XmlElement]
        public EncryptedValue Key { get; set; }
    }
}
