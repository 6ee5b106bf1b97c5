using System;

namespace Alsavex.Core.Validation
{
    public static class PublicMessageExceptionExtensionMethods
    {
        public static string GetPublicMessage(this Exception exception)
        {
            // The inner exception's public message is appended to this PublicMessage; the inner
            // exception's Message is private and stays out.
            var noRetriesException = exception as NoRetriesException;
            if (noRetriesException != null)
            {
                var ivmse = exception.InnerException as IPublicMessageException;
                if (ivmse != null)
                    return $"{noRetriesException.PublicMessage} {ivmse.PublicMessage}";
                return noRetriesException.PublicMessage;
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
