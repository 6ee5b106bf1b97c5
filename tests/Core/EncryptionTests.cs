/*
 * Exercises the core encryption services: Rijndael string encryption with key rotation, content
 * keys derived from a seed, AES streams with a fixed key and IV, and RSA through a certificate
 * locator. The stream test computes its expected ciphertext with the framework's own Aes. Key
 * derivation is checked against a fixed known answer.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Alsavex.Core.Encryption;
using Alsavex.Core.Processing;
using Alsavex.Tests.Containers;
using Xunit;

namespace Alsavex.Tests.Core
{
    public class EncryptionTests
    {
        /// <summary>
        /// Both keys are 32 bytes, base64 encoded: bytes 0 to 31 for the current key and bytes 100
        /// to 131 for the old one.
        /// </summary>
        private static readonly string CurrentKey = Convert.ToBase64String(Enumerable.Range(0, 32).Select(i => (byte)i).ToArray());
        private static readonly string OldKey = Convert.ToBase64String(Enumerable.Range(100, 32).Select(i => (byte)i).ToArray());

        [Fact]
        public void RijndaelValuesAreReadWithTheCurrentAndTheOldKey()
        {
            var service = new RijndaelStringEncryptionService(CurrentKey, OldKey);
            var encrypted = service.Encrypt("secret");
            var encryptedWithOldKey = new RijndaelStringEncryptionService(OldKey).Encrypt("old secret");

            // An encrypted value is two base64 parts joined by '@'.
            Assert.Matches("^[A-Za-z0-9+/=]+@[A-Za-z0-9+/=]+$", encrypted);
            Assert.Equal("secret", service.Decrypt(encrypted));
            Assert.Equal("old secret", service.Decrypt(encryptedWithOldKey));
            // Without the old key, the old-key value cannot be read, so the second constructor
            // argument is what lets rotated values still decrypt.
            Assert.ThrowsAny<Exception>(() => new RijndaelStringEncryptionService(CurrentKey).Decrypt(encryptedWithOldKey));
        }

        [Theory]
        [InlineData("XVBovsmzhP9gRIZxWfFta3VVRPzVEWmJsazEJ46I", "01020304-0506-0708-090A-AABBCCDDEEFF", "GUf166PQbx+sgBADjyBMvw==")]
        public void ContentKeysAreDerivedFromTheKeySeed(string seed, string keyId, string expectedKey)
        {
            // The seed's 40 base64 characters, with no padding, decode to 30 bytes.
            var key = AesContentKey.Generate(Guid.Parse(keyId), Convert.FromBase64String(seed));

            Assert.Equal(expectedKey, Convert.ToBase64String(key.Key));
            // A 29-byte seed with an empty key ID is refused.
            Assert.Throws<ArgumentException>(() => AesContentKey.Generate(Guid.Empty, new byte[29]));
        }

        [Fact]
        public async Task KeyIvStreamsRoundTripAndLeaveTheOutputOpen()
        {
            // 200001 bytes is 12500 blocks of 16 plus one byte, so the last block is padded and
            // the ciphertext is 200016 bytes. (byte)(i * 31) wraps modulo 256.
            var data = Enumerable.Range(0, 200001).Select(i => (byte)(i * 31)).ToArray();
            var key = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();
            var iv = Enumerable.Range(0, 16).Select(i => (byte)(i + 1)).ToArray();
            var service = new KeyIvCryptoService(key, iv);

            var encrypted = new MemoryStream();
            await service.EncryptStream(new MemoryStream(data), encrypted, ProcessingToken.None);
            var decrypted = new MemoryStream();
            await service.DecryptStream(new MemoryStream(encrypted.ToArray()), decrypted, ProcessingToken.None);

            // MemoryStream.CanWrite turns false once the stream is disposed, so this shows that
            // neither call disposed its output stream.
            Assert.True(encrypted.CanWrite && decrypted.CanWrite);
            using (var aes = Aes.Create())
            {
                // Aes.Create defaults to CBC mode with PKCS7 padding, so matching its output ties
                // the service to those settings.
                Assert.Equal(aes.CreateEncryptor(key, iv).TransformFinalBlock(data, 0, data.Length), encrypted.ToArray());
            }
            Assert.Equal(data, decrypted.ToArray());
        }

        [Fact]
        public void RsaDecryptsWhatItsCertificateEncryptedAndRefusesOtherKeys()
        {
            var publicOnly = new X509Certificate2(TestCertificates.Recipient.RawData);
            var data = new byte[] { 1, 2, 3, 4 };

            // Encrypting needs only the public certificate; decrypting reads the certificate that
            // holds the private key.
            var encrypted = new RsaCryptographicService(new Locator(publicOnly, TestCertificates.Recipient)).Encrypt(data);

            Assert.Equal(data, new RsaCryptographicService(new Locator(publicOnly, TestCertificates.Recipient)).Decrypt(encrypted));
            // Putting another certificate's key, or a certificate without a private key, in the
            // decryption slot fails with CryptographicException.
            Assert.Throws<CryptographicException>(() => new RsaCryptographicService(new Locator(null, TestCertificates.Other)).Decrypt(encrypted));
            Assert.Throws<CryptographicException>(() => new RsaCryptographicService(new Locator(null, publicOnly)).Decrypt(encrypted));
        }

        private class Locator : IX509CertificateLocator
        {
            private readonly X509Certificate2 _withoutPrivateKey;
            private readonly X509Certificate2 _withPrivateKey;

            public Locator(X509Certificate2 withoutPrivateKey, X509Certificate2 withPrivateKey)
            {
                _withoutPrivateKey = withoutPrivateKey;
                _withPrivateKey = withPrivateKey;
            }

            public X509Certificate2 LoadCertificateWithoutPrivateKey() => _withoutPrivateKey;
            public X509Certificate2 LoadCertificateWithPrivateKey() => _withPrivateKey;
        }
    }
}
