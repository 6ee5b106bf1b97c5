/*
 * Carries one entry extracted from a CPIX document: its text and byte value, its key ID and its
 * content key.
 */
using System;

namespace Alsavex.Core.Encryption
{
    public class CpixElement
    {
        public string Value { get; set; }
        public Byte[] ByteValue { get; set; }
        public Guid KeyId { get; set; }
        public Byte[] ContentKey { get; set; }
    }
}
