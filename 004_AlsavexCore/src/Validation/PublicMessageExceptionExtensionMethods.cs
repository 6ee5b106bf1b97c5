using System;

namespace Alsavex.Core.Validation
{
    public static class PublicMessageExceptionExtensionMethods
    {
        public static string GetPublicMessage(this Exception exception)
        {
            // The inner exception decides the text. Its public message is appended to this
            // Message, or else its Message is used, or else this Message alone.
            if (exception is NoRetriesException)
            {
                var ivmse = exception.InnerException as IPublicMessageException;
                if (ivmse != null)
                    return $"{exception.Message} {ivmse.PublicMessage}";
                if (exception.InnerException != null)
                    return exception.InnerException.Message;
                return exception.Message;
            }

            var aggregatedException = exception as IPublicMessageException;
            if (aggregatedException != null)
            {
                return aggregatedException.PublicMessage;
            }
            // A plain exception without an inner one yields a generic text, never its own Message.
            return exception.InnerException != null
                ? exception.InnerException.Message : "An unknown error occured.";
        }
    }
}
