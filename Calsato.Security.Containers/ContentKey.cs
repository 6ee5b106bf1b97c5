using System;

namespace Calsato.Security.Containers
{
    /// <summary>
    /// Represents a content key.
    /// </summary>
    public sealed class ContentKey
    {
        /// <summary>
        /// The ID of the content key.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The data of the content key.
        /// </summary>
        public byte[] Data { get; set; }
    }
}
