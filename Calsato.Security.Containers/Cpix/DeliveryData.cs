using Calsato.Security.Containers.Common;
using System.Xml.Serialization;

namespace Calsato.Security.Containers.Cpix
{
    /// <summary>
    /// Wraps the `ContentKey`.
    /// <br />
    /// http://dashif.org/identifiers/content_protection/cpix/#deliverydata
    /// </summary>
    public sealed class DeliveryData
    {
        /// <summary>
        /// Contains the decryption information.
        /// </summary>
        [XmlElement]
        public DeliveryKey DeliveryKey { get; set; }

        /// <summary>
        /// Describes the key used to encrypt the content keys.
        /// </summary>
        [XmlElement]
        public DocumentKey DocumentKey { get; set; }

        /// <summary>
        /// Contains the encrypted MAC key.
        /// </summary>
        [XmlElement("MACKey")]
        public MacKey MacKey { get; set; }
    }
}
