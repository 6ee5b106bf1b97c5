using System.Xml.Serialization;

namespace Calsato.Security.Containers.Pskc
{
    /// <summary>
    /// A `KeyPackage` represents a set of information related to a single target `Key`.<br />
    /// https://tools.ietf.org/html/rfc6030#section-2.6.1
    /// </summary>
    public sealed class KeyPackage
    {
        /// <summary>
        /// Contains the encrypted key seed and its MAC.
        /// </summary>
        [XmlElement]
        public Key Key { get; set; }
    }
}
