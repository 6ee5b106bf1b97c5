using Calsato.Security.Containers.Common;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calsato.Security.Containers.Cpix
{
    /// <summary>
    /// Represents a DASH Content Package Information Exchange (CPIX) document.<br />
    /// http://dashif.org/identifiers/content_protection/cpix/
    /// </summary>
    [XmlRoot("CPIX", Namespace = XmlNamespace.Cpix)]
    public sealed class CpixDocument
    {
        /// <summary>
        /// You can provide multiple delivery data, if the same data should be encrypted for different certificates.
        /// </summary>
        [XmlElement]
        public List<DeliveryData> DeliveryData { get; } = new List<DeliveryData>();

        /// <summary>
        /// Contains the encryption keys that should be encrypted.
        /// </summary>
        [XmlElement("ContentKey")]
        public List<ContentKey> ContentKeys { get; } = new List<ContentKey>();
    }
}
