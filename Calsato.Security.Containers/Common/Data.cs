using System.Xml.Serialization;

namespace Calsato.Security.Containers.Common
{
    /// <summary>
    /// Holds the secret.
    /// <br />
    /// https://tools.ietf.org/html/draft-ietf-keyprov-pskc-labels-11#section-6.1.3
    /// </summary>
    public sealed class Data
    {
        /// <summary>
        /// Contains the secret.
        /// </summary>
        [XmlElement]
        public Secret Secret { get; set; }
    }
}
