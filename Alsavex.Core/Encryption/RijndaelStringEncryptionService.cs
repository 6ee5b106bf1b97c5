/*
 * Encrypts strings with Rijndael in CBC mode under one current key. It decrypts by trying the
 * current key first and then an optional older key. Encrypt creates a fresh IV on each call and
 * returns "ciphertext@iv" with both parts in Base64. Decrypt splits on '@' and passes each
 * candidate key to the private helper until one succeeds. Keys arrive as Base64 or ASCII text and
 * are parsed once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using NServiceBus.Config;

namespace Alsavex.Core.Encryption
{
    public class RijndaelStringEncryptionService
    {
        /// <summary>
        /// Used for every Encrypt call; also the first entry in the decryption list.
        /// </summary>
        private readonly byte[] _encryptionKey;
        /// <summary>
        /// Tried in order: the current key first, then the old key if one was supplied.
        /// </summary>
        private readonly List<byte[]> _decryptionKeys;

        public RijndaelStringEncryptionService(string encryptionKey, KeyFormat keyFormat = KeyFormat.Base64)
        {
            _encryptionKey = ParseKey(encryptionKey, keyFormat);
            _decryptionKeys = new List<byte[]>
            {
                _encryptionKey
            };
        }

        public RijndaelStringEncryptionService(string rijndaelEncryptionKey, string oldRijndaelEncryptionKey, KeyFormat keyFormat = KeyFormat.Base64)
        {
            _encryptionKey = ParseKey(rijndaelEncryptionKey, keyFormat);
            _decryptionKeys = new List<byte[]>
            {
                _encryptionKey
            };

            // A null or empty old key is ignored, which leaves only the current key for
            // decryption.
            if (!string.IsNullOrEmpty(oldRijndaelEncryptionKey))
            {
                _decryptionKeys.Add(ParseKey(oldRijndaelEncryptionKey, keyFormat));
            }
        }

        public string Decrypt(string encryptedText)
        {
            // Expects the "cipher@iv" shape that Encrypt produces. A value with no '@' throws
            // IndexOutOfRangeException on parts[1], and anything after a second '@' is ignored.
            var parts = encryptedText.Split('@');
            var encryptedBase64Value = parts[0];
            var ivBase64 = parts[1];

            // Only a CryptographicException moves on to the next key. Any other exception, such as
            // one from malformed Base64, propagates immediately.
            foreach (var key in _decryptionKeys)
            {
                try
                {
                    return Decrypt(encryptedBase64Value, ivBase64, key);
                }
                catch (CryptographicException)
                {
                }                
            }

            // Reached only when every configured key failed with a CryptographicException.
            throw new Exception("Could not decrypt the value - please check the configured Rijndael keys");
        }

        /// <summary>
        /// Setting an IV or key of a size Rijndael does not accept throws a CryptographicException,
        /// which the caller treats like a wrong key. The plaintext is read back through
        /// StreamReader's default UTF-8 decoding, matching the StreamWriter default used in
        /// Encrypt.
        /// </summary>
        private static string Decrypt(string encryptedBase64Value, string base64Iv, byte[] key)
        {
            using (var rijndaelManaged = new RijndaelManaged())
            {
                var encryptedBytes = Convert.FromBase64String(encryptedBase64Value);

                rijndaelManaged.IV = Convert.FromBase64String(base64Iv);
                rijndaelManaged.Mode = CipherMode.CBC;
                rijndaelManaged.Key = key;

                using (var decryptor = rijndaelManaged.CreateDecryptor())
                using (var memoryStream = new MemoryStream(encryptedBytes))
                using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                using (var reader = new StreamReader(cryptoStream))
                {
                    return reader.ReadToEnd();                    
                }
            }
        }

        public string Encrypt(string value)
        {
            using (var rijndaelManaged = new RijndaelManaged())
            {
                rijndaelManaged.Key = _encryptionKey;
                rijndaelManaged.Mode = CipherMode.CBC;
                // A new random IV on each call, so encrypting the same value twice gives different
                // output.
                rijndaelManaged.GenerateIV();

                using (var encryptor = rijndaelManaged.CreateEncryptor())
                using (var memoryStream = new MemoryStream())
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                using (var writer = new StreamWriter(cryptoStream))
                {
                    writer.Write(value);
                    // Pushes the writer's buffered text into the crypto stream, then writes the
                    // final padded block. Reading memoryStream before FlushFinalBlock would miss
                    // the last block.
                    writer.Flush();
                    cryptoStream.Flush();
                    cryptoStream.FlushFinalBlock();

                    // The IV travels with the ciphertext because Decrypt needs it. With the
                    // default 128-bit block it is 16 bytes, which is 24 Base64 characters.
                    return Convert.ToBase64String(memoryStream.ToArray()) + "@" + Convert.ToBase64String(rijndaelManaged.IV);
                }
            }
        }

        /// <summary>
        /// ASCII text maps each character to one byte, so a 32-character key gives 32 bytes. Base64
        /// text is decoded, so 44 Base64 characters give 32 bytes. Any other format throws
        /// NotSupportedException.
        /// </summary>
        static byte[] ParseKey(string key, KeyFormat keyFormat)
        {
            if (keyFormat == KeyFormat.ASCII)
                return System.Text.Encoding.ASCII.GetBytes(key);
            if (keyFormat == KeyFormat.Base64)
                return Convert.FromBase64String(key);
            throw new NotSupportedException("Unsupported KeyFormat");
        }
    }
}
