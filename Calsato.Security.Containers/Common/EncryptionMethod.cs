using System.Xml.Serialization;

namespace Calsato.Security.Containers.Common
{
    /// <summary>
    /// The `EncryptionMethod` element describes a specific algorithm used to encrypt the `CipherData`.<br />
    /// https://www.w3.org/TR/xmlenc-core1/#sec-EncryptionMethod
    /// </summary>
    public sealed class EncryptionMethod
    {
        /// <summary>
        /// The encryption algorithm used to encrypt the `CipherData`.
        /// <br />
        /// Example, no additional parameters needed: `http://www.w3.org/2001/04/xmlenc#aes256-cbc`
        /// <br />
        /// Calsato containers use only following algorithms as listed in Calsato.Security.Containers.Identifier. For others, feel free to leave a feature request.
        /// </summary>
        [XmlAttribute]
        public string Algorithm { get; set; }
    }
}
