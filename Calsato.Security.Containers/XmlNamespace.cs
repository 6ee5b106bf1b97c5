namespace Calsato.Security.Containers
{
    /// <summary>
    /// Holds the XML namespaces used by the supported content protection specifications.
    /// </summary>
    public static class XmlNamespace
    {
        /// <summary>
        /// Namespace of CPIX.
        /// </summary>
        public const string Cpix = "urn:dashif:org:cpix";

        /// <summary>
        /// Namespace of PSKC.
        /// </summary>
        public const string Pskc = "urn:ietf:params:xml:ns:keyprov:pskc";

        /// <summary>
        /// Namespace of XML-DSIG.
        /// </summary>
        public const string DigitalSignature = "http://www.w3.org/2000/09/xmldsig#";

        /// <summary>
        /// Namespace of XML-ENC.
        /// </summary>
        public const string Encryption = "http://www.w3.org/2001/04/xmlenc#";
    }
}
