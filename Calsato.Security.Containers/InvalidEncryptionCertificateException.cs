/*
 * Declares a serializable Exception subtype for an encryption certificate problem that adds no
 * state of its own and only forwards each constructor to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Calsato.Security.Containers
{
    [Serializable]
    public class InvalidEncryptionCertificateException : Exception
    {
        public InvalidEncryptionCertificateException()
        {
        }

        public InvalidEncryptionCertificateException(string message)
            : base(message)
        {
        }

        public InvalidEncryptionCertificateException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// This serialization constructor rebuilds the exception from SerializationInfo, so that a
        /// formatter can deserialize this type.
        /// </summary>
        protected InvalidEncryptionCertificateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
