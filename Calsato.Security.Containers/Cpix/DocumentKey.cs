using Calsato.Security.Containers.Common;
using System.Xml.Serialization;

namespace Calsato.Security.Containers.Cpix
{
    /// <summary>
    /// Describes the key used to encrypt the content keys.
    /// <br />
    /// http://dashif.org/identifiers/content_protection/cpix/#documentkey
    /// </summary>
    public sealed class DocumentKey
    {
        /// <summary>
        /// The encryption algorithm used to encrypt the key given in `Data`.
        /// Calsato containers use only following algorithms as listed in Calsato.Security.Containers.Identifier. For others, feel free to leave a feature request.
        /// </summary>
        [XmlAttribute]
        public string Algorithm { get; set; }

        /// <summary>
        /// Contains the document key.
        /// </summary>
        [XmlElement]
        public Data Data { get; set; }
    }
}
