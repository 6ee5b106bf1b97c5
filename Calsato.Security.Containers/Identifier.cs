namespace Calsato.Security.Containers
{
    /// <summary>
    /// Holds the IDs of the supported content protection algorithms.
    /// </summary>
    public static class Identifier
    {
        /// <summary>
        /// AES CBC with 256 bits key size.
        /// <br />
        /// https://www.w3.org/TR/xmlenc-core1/#sec-Alg-Block
        /// </summary>
        public const string Aes256Cbc = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";

        /// <summary>
        /// Calsato-specific algorithm ID: content encryption key.
        /// </summary>
        public const string CalsatoContentKey = "urn:calsato:contentkey";

        /// <summary>
        /// Calsato-specific algorithm ID: key seed.
        /// </summary>
        public const string CalsatoKeySeed = "urn:calsato:keyseed";

        /// <summary>
        /// RSA-OAEP
        /// <br />
        /// https://www.w3.org/TR/xmlenc-core1/#sec-Alg-KeyTransport
        /// </summary>
        public const string RsaOaep = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";

        /// <summary>
        /// SHA 512
        /// <br />
        /// https://www.w3.org/TR/xmlenc-core1/#sec-MessageDigests
        /// </summary>
        public const string XmlEncSha512 = "http://www.w3.org/2001/04/xmlenc#sha512";

        /// <summary>
        /// HMAC-SHA512
        /// <br />
        /// https://www.w3.org/TR/xmldsig-more/#sec-HMAC-SHA2
        /// </summary>
        public const string XmlDsigHmacSha512 = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha512";

        /// <summary>
        /// RSA PKCS1 Signing Algo with SHA 512. (Public key: RSA1024 or 2048, Digest: SHA512).
        /// <br />
        /// https://tools.ietf.org/html/rfc3275#section-3.2.1
        /// </summary>
        public const string XmlDsigRsaSha512 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";
    }
}
