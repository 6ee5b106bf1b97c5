using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Alsavex.Core.Encryption
{
    /// <summary>
    /// RSA-OAEP encryption with the service certificate: anyone encrypts with the public key, only
    /// the service decrypts. The certificates are loaded on each call.
    /// </summary>
    public class RsaCryptographicService
    {
        private readonly IX509CertificateLocator _certificateLocator;

        public RsaCryptographicService(IX509CertificateLocator certificateLocator)
        {
            _certificateLocator = certificateLocator;
        }

        public byte[] Encrypt(byte[] data)
        {
            using (var rsa = GetCertificate(_certificateLocator.LoadCertificateWithoutPrivateKey()).GetRSAPublicKey())
            {
                return rsa.Encrypt(data, RSAEncryptionPadding.OaepSHA1);
            }
        }

        /// <summary>
        /// Throws CryptographicException when the data was not encrypted for this certificate or
        /// is damaged.
        /// </summary>
        public byte[] Decrypt(byte[] encryptedData)
        {
            using (var rsa = GetCertificate(_certificateLocator.LoadCertificateWithPrivateKey()).GetRSAPrivateKey())
            {
                if (rsa == null)
                    throw new CryptographicException("The certificate has no private key.");
                try
                {
                    return rsa.Decrypt(encryptedData, RSAEncryptionPadding.OaepSHA1);
                }
                catch (Exception exception) when (!(exception is CryptographicException))
                {
                    throw new CryptographicException("The data could not be decrypted.", exception);
                }
            }
        }

        /// <summary>
        /// The public certificate in DER form.
        /// </summary>
        public byte[] GetPublicCertificate()
        {
            return GetCertificate(_certificateLocator.LoadCertificateWithoutPrivateKey()).Export(X509ContentType.Cert);
        }

        private static X509Certificate2 GetCertificate(X509Certificate2 certificate)
        {
            return certificate ?? throw new InvalidOperationException("No certificate was found.");
        }
    }
}
