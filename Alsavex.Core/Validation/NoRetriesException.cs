using System;

namespace Alsavex.Core.Validation
{
    /// <summary>
    /// GetPublicMessage treats this type on its own, building the outgoing text from PublicMessage
    /// and the inner exception.
    /// </summary>
    public class NoRetriesException : Exception, IPublicMessageException
    {
        public string PublicMessage { get; }

        //Only a public message for the first job state reporting
        public NoRetriesException(string privateMessage, string publicMessage) : base(privateMessage)
        {
            PublicMessage = publicMessage;
        }

        public NoRetriesException(string privateMessage, string publicMessage, Exception innerException) : base(privateMessage, innerException)
        {
            PublicMessage = publicMessage;
        }
    }
}
