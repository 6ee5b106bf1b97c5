namespace Calsato.Security.Containers
{
    /// <summary>
    /// Holds the preferred XML namespace prefixes for the supported content protection specifications.
    /// </summary>
    public static class XmlPrefix
    {
        /// <summary>
        /// Preferred namespace prefix for elements of CPIX.
        /// </summary>
        public const string Cpix = "cpix";

        /// <summary>
        /// Preferred namespace prefix for elements of XML-DSIG.
        /// </summary>
        public const string DigitalSignature = "ds";

        /// <summary>
        /// Preferred namespace prefix for elements of XML-ENC.
        /// </summary>
        public const string Encryption = "xenc";

        /// <summary>
        /// Preferred namespace prefix for elements of PSKC.
        /// </summary>
        public const string Pskc = "pskc";
    }
}
