/*
 * Exception for a broken contract that carries a separate PublicMessage for outward reporting
 * alongside the ordinary Message.
 */
using System;

namespace Alsavex.Core.Validation
{
    public class ContractException : InvalidOperationException, IPublicMessageException
    {
        public string PublicMessage { get; set; }

        public ContractException(string publicMessage) : base(publicMessage)
        {
            PublicMessage = publicMessage;
        }

        public ContractException(string message, string publicMessage) : base(message)
        {
            PublicMessage = publicMessage;
        }

        /// <summary>
        /// Message comes from the given exception; if that exception has a public message too, it
        /// comes first and the new text follows on the next line, otherwise only the new text is
        /// used.
        /// </summary>
        public ContractException(Exception exception, string publicMessage) : base(exception.Message)
        {
            var publicMessageException = exception as IPublicMessageException;
            PublicMessage = publicMessageException != null
                ? $"{publicMessageException.PublicMessage}{Environment.NewLine}{publicMessage}"
                : publicMessage;
        }
    }
}
