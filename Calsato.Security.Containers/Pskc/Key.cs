using Calsato.Security.Containers.Common;
using System;
using System.Xml.Serialization;

namespace Calsato.Security.Containers.Pskc
{
    /// <summary>
    /// The `Key` element identifies a `KeyPackage`.<br />
    /// https://tools.ietf.org/html/rfc6030#section-2.9
    /// </summary>
    public sealed class Key
    {
        /// <summary>
        /// The ID of the key seed. Is used to identify the key seed to Calsato Store.
        /// </summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>
        /// The algorithm of the key.
        /// <br />
        /// Calsato containers use only following algorithms as listed in Calsato.Security.Containers.Identifier. For others, feel free to leave a feature request.
        /// </summary>
        [XmlAttribute]
        public string Algorithm { get; set; }

        /// <summary>
        /// Contains the encrypted key seed and its MAC.
        /// </summary>
        [XmlElement]
        public Data Data { get; set; }
    }
}
