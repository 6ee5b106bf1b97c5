/*
 * Holds the key and IV used for stream encryption and decryption, together with related cipher
 * metadata.
 */
using System;

namespace Alsavex.Core.Encryption
{
    public class CryptoSettings
    {
        /// <summary>
        /// Leaves Key and the IV null, so HasKeyAndIv is false until both are set.
        /// </summary>
        public CryptoSettings()
        {
        }

        /// <summary>
        /// The key and IV that a caller hands in to decrypt a tenant's files.
        /// </summary>
        public CryptoSettings(byte[] key, byte[] iv)
        {
            Key = key;
            InitializationVector = iv;
        }

        public byte[] Key { get; set; }
        /// <summary>
        /// Alias for InitializationVector; both names read and write the same value.
        /// </summary>
        public byte[] Iv
        {
            get { return InitializationVector; }
            set { InitializationVector = value; }
        }
        /// <summary>
        /// True only when the key and the IV are both non-null and non-empty. An empty array counts
        /// as missing.
        /// </summary>
        public bool HasKeyAndIv
        {
            get { return Key != null && Key.Length > 0 && InitializationVector != null && InitializationVector.Length > 0; }
        }

        public string Cipher { get; set; }
        public string InnerCipher { get; set; } 
        public Byte[] InitializationVector { get; set; }
        public string DdrmType { get; set; }
        public Guid DdrmKid { get; set; }
        public UInt32 CryptoUid { get; set; }
        public Boolean IsTransient { get; set; }
    }
}
