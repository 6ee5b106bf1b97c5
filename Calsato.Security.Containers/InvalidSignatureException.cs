/*
 * Declares a serializable Exception subtype for a signature problem that adds no state of its own
 * and forwards each constructor to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Calsato.Security.Containers
{
    [Serializable]
    public class InvalidSignatureException : Exception
    {
        public InvalidSignatureException()
        {
        }

        public InvalidSignatureException(string message)
            : base(message)
        {
        }

        public InvalidSignatureException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// This serialization constructor rebuilds the exception from SerializationInfo, so that a
        /// formatter can deserialize it.
        /// </summary>
        protected InvalidSignatureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
