using System;
using System.Linq;
using System.Security.Cryptography;

namespace Alsavex.Core.Encryption
{
    /// <summary>
    /// A 16-byte AES content key derived from a key seed and a key id, as PlayReady key servers
    /// derive them, so the same seed and id always give the same key.
    /// </summary>
    public class AesContentKey
    {
        private const int KeySeedLength = 30;

        private AesContentKey(Guid keyId, byte[] key)
        {
            KeyId = keyId;
            Key = key;
        }

        public Guid KeyId { get; }
        public byte[] Key { get; }

        /// <summary>
        /// Uses the first 30 bytes of the seed; a shorter seed throws ArgumentException.
        /// </summary>
        public static AesContentKey Generate(Guid keyId, byte[] keySeed)
        {
            if (keySeed == null || keySeed.Length < KeySeedLength)
                throw new ArgumentException($"The key seed must have at least {KeySeedLength} bytes.", nameof(keySeed));

            var seed = keySeed.Take(KeySeedLength).ToArray();
            var kid = keyId.ToByteArray();
            using (var sha = SHA256.Create())
            {
                var a = sha.ComputeHash(seed.Concat(kid).ToArray());
                var b = sha.ComputeHash(seed.Concat(kid).Concat(seed).ToArray());
                var c = sha.ComputeHash(seed.Concat(kid).Concat(seed).Concat(kid).ToArray());

                var key = new byte[16];
                for (var i = 0; i < key.Length; i++)
                    key[i] = (byte) (a[i] ^ a[i + 16] ^ b[i] ^ b[i + 16] ^ c[i] ^ c[i + 16]);
                return new AesContentKey(keyId, key);
            }
        }
    }
}
