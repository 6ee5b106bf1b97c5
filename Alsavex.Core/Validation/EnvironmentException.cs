/*
 * Exception for a failure in the processing environment, keeping a PublicMessage apart from the
 * detailed Message.
 */
using System;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Text;

namespace Alsavex.Core.Validation
{
    [Serializable]
    public class EnvironmentException : Exception, IPublicMessageException
    {
        /// <summary>
        /// The detailed message is the public text, a period, a newline and the process log output
        /// passed through CutString with 5000; PublicMessage keeps only the public text.
        /// </summary>
        public EnvironmentException(string publicMessage, ProcessingResult processingResult)
            : base($"{publicMessage}.{Environment.NewLine}{processingResult.LogOutput.CutString(5000)}")
        {
            PublicMessage = publicMessage;
        }

        public EnvironmentException(string publicMessage) : base(publicMessage)
        {
            PublicMessage = publicMessage;
        }

        public EnvironmentException(string message, string publicMessage) : base(message)
        {
            PublicMessage = publicMessage;
        }

        public EnvironmentException(string message, string publicMessage, Exception inner) : base(message, inner)
        {
            PublicMessage = publicMessage;
        }

        public string PublicMessage { get; set; }
    }
}
