using System;

namespace Alsavex.Core.Encryption
{
    /// <summary>
    /// Settings produced by encryption and needed again for decryption.
    /// </summary>
    public class CryptoSettings
    {
        public string Cipher { get; set; }
        public string InnerCipher { get; set; } 
        /// <summary>
        /// Must be kept with the data, since decryption needs the same IV.
        /// </summary>
        public Byte[] InitializationVector { get; set; }
        public string DdrmType { get; set; }
        public Guid DdrmKid { get; set; }
        public UInt32 CryptoUid { get; set; }
        /// <summary>
        /// Marks settings not meant to be kept.
        /// </summary>
        public Boolean IsTransient { get; set; }
    }
}
