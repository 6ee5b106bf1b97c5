using Calsato.Security.Containers.Common;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calsato.Security.Containers.Pskc
{
    /// <summary>
    /// Represents a Portable Symmetric Key Container (PSKC) document.<br />
    /// https://tools.ietf.org/html/rfc6030
    /// </summary>
    [XmlRoot("KeyContainer", Namespace = XmlNamespace.Pskc)]
    public sealed class PskcDocument
    {
        /// <summary>
        /// The information to decrypt the `EncryptedValue`.
        /// </summary>
        [XmlElement]
        public EncryptionKey EncryptionKey { get; set; }

        /// <summary>
        /// Provides a way for the client to indicate the PSKC version of the document.
        /// <br />
        /// For PSKC 1.0, the value should be "1.0".
        /// <br />
        /// https://tools.ietf.org/html/rfc6030#section-2.1
        /// </summary>
        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// The information about the MAC protecting the target key values.
        /// <br />
        /// </summary>
        [XmlElement("MACMethod")]
        public MacMethod MacMethod { get; set; }

        /// <summary>
        /// The key packages of the document, each holding a single key.
        /// <br />
        /// https://tools.ietf.org/html/rfc6030#section-2.6.1
        /// </summary>
        [XmlElement("KeyPackage")]
        public List<KeyPackage> KeyPackages { get; private set; } = new List<KeyPackage>();
    }
}
