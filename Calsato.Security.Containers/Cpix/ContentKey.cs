using Calsato.Security.Containers.Common;
using System;
using System.Xml.Serialization;

namespace Calsato.Security.Containers.Cpix
{
    /// <summary>
    /// Represents a content key.<br />
    /// http://dashif.org/identifiers/content_protection/cpix/#encryption-contentkey
    /// </summary>
    public sealed class ContentKey
    {
        /// <summary>
        /// The ID of the content key.
        /// </summary>
        [XmlAttribute("kid")]
        public Guid Id { get; set; }

        /// <summary>
        /// Used encryption algorithm. Usually: AES CBC
        /// <br />
        /// Calsato containers use only following algorithms as listed in Calsato.Security.Containers.Identifier. For others, feel free to leave a feature request.
        /// <br />
        /// http://dashif.org/identifiers/content_protection/cpix/#cipher-data-and-encryptables
        /// </summary>
        [XmlAttribute]
        public string Algorithm { get; set; }

        /// <summary>
        /// Contains the encrypted key.
        /// </summary>
        [XmlElement]
        public Data Data { get; set; }
    }
}
