/*
 * Declares a serializable exception with no fields of its own, so every constructor simply
 * forwards to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Calsato.Security.Containers.Pskc
{
    [Serializable]
    public class InvalidPskcException : Exception
    {
        public InvalidPskcException()
        {
        }

        public InvalidPskcException(string message)
            : base(message)
        {
        }

        public InvalidPskcException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Called when deserializing; it is protected so that subclasses can chain to it.
        /// </summary>
        protected InvalidPskcException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
