/*
 * Declares a serializable exception that adds no state of its own; each constructor passes its
 * arguments unchanged to the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Calsato.Security.Containers.Cpix
{
    [Serializable]
    public class InvalidCpixException : Exception
    {
        public InvalidCpixException()
        {
        }

        public InvalidCpixException(string message)
            : base(message)
        {
        }

        public InvalidCpixException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor: the base class restores the message and inner exception
        /// from info.
        /// </summary>
        protected InvalidCpixException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
