using System;

namespace Calsato.Security.Containers
{
    /// <summary>
    /// Represents a key seed.
    /// </summary>
    public sealed class KeySeed
    {
        /// <summary>
        /// The ID of the key seed.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The data of the key seed.
        /// </summary>
        public byte[] Data { get; set; }
    }
}
