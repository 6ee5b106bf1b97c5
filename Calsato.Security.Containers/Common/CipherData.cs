using System.Xml.Serialization;

namespace Calsato.Security.Containers.Common
{
    /// <summary>
    /// The `CipherData` element holds the encrypted value.<br />
    /// https://www.w3.org/TR/xmlenc-core1/#sec-The-CipherData-Element
    /// </summary>
    public sealed class CipherData
    {
        /// <summary>
        /// The element content is the encrypted octet sequence being base64 encoded.
        /// <br />
        /// Example: `PD94bWwgdmVyc2lvbj0iMS4wIiBlbmNvZGluZz0iVVRGLTgiIHN0YW5kYWxvbmU9Im5vIj8+DQo=`
        /// </summary>
        [XmlElement(Namespace = XmlNamespace.Encryption)]
        public byte[] CipherValue { get; set; }
    }
}
