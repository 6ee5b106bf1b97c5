using System;
using System.Security.Cryptography;

namespace Calsato.Security.Containers
{
    /// <summary>
    /// Represents a PKCS #1 RSA-SHA512 signature description.
    /// </summary>
    public sealed class RsaPkcs1Sha512SignatureDescription : SignatureDescription
    {
        private const string Sha512HashAlgorithm = "SHA512";

        /// <summary>
        /// Initializes an instance of <see cref="RsaPkcs1Sha512SignatureDescription"/>.
        /// </summary>
        public RsaPkcs1Sha512SignatureDescription()
        {
            KeyAlgorithm = typeof(RSACryptoServiceProvider).FullName;
            // The base CreateDigest resolves this type name through CryptoConfig. The digest it
            // yields must match the SHA-512 named in SetHashAlgorithm, or signatures will not
            // verify.
            DigestAlgorithm = typeof(SHA512Managed).FullName;
            FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).FullName;
            DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).FullName;
        }

        /// <summary>
        /// Creates an instance of <see cref="RSAPKCS1SignatureFormatter"/>.
        /// </summary>
        /// <seealso cref="RSAPKCS1SignatureFormatter.SetHashAlgorithm"/>
        /// <param name="key">
        /// A public or private RSA key.
        /// If the key parameter contains a public RSA key, only signature verification can be performed.
        /// If the key parameter contains a private RSA key, both signature creation and verification can be performed.
        /// </param>
        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            var signatureFormatter = new RSAPKCS1SignatureFormatter(key);

            // The formatter refuses to sign until a hash algorithm is set, and it embeds this
            // algorithm's identifier in the signature. The hash passed to CreateSignature must be
            // the 64-byte SHA-512 digest.
            signatureFormatter.SetHashAlgorithm(Sha512HashAlgorithm);

            return signatureFormatter;
        }

        /// <summary>
        /// Creates an instance of <see cref="RSAPKCS1SignatureDeformatter"/>.
        /// </summary>
        /// <seealso cref="RSAPKCS1SignatureDeformatter.SetHashAlgorithm"/>
        /// <param name="key">
        /// A public or private RSA key.
        /// If the key parameter contains a public RSA key, only signature verification can be performed.
        /// If the key parameter contains a private RSA key, both signature creation and verification can be performed.
        /// </param>
        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            var signatureDeformatter = new RSAPKCS1SignatureDeformatter(key);

            // This must name the same algorithm as the formatter, or VerifySignature returns false
            // for a valid signature.
            signatureDeformatter.SetHashAlgorithm(Sha512HashAlgorithm);

            return signatureDeformatter;
        }
    }
}
