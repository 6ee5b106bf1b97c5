/*
 * Declares a serializable Exception subtype for a signing certificate problem that adds no state
 * and forwards each constructor to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Calsato.Security.Containers
{
    [Serializable]
    public class InvalidSigningCertificateException : Exception
    {
        public InvalidSigningCertificateException()
        {
        }

        public InvalidSigningCertificateException(string message)
            : base(message)
        {
        }

        public InvalidSigningCertificateException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// This serialization constructor rebuilds the exception from SerializationInfo, so that a
        /// formatter can deserialize it.
        /// </summary>
        protected InvalidSigningCertificateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
