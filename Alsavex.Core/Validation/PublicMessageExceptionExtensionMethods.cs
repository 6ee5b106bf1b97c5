/*
 * Picks the text of an exception that may be shown outward: a NoRetriesException combines its own
 * and its inner exception's public messages, any other IPublicMessageException gives its
 * PublicMessage, and anything else falls back to its inner exception's Message or a fixed text.
 */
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
                var innerPublicMessageException = exception.InnerException as IPublicMessageException;
                if (innerPublicMessageException != null)
                    return $"{noRetriesException.PublicMessage} {innerPublicMessageException.PublicMessage}";
                return noRetriesException.PublicMessage;
            }

            var publicMessageException = exception as IPublicMessageException;
            if (publicMessageException != null)
            {
                return publicMessageException.PublicMessage;
            }
            // The exception's own Message is not used here, so an InvalidOperationException("x")
            // without an inner exception yields "An unknown error occured.".
            return exception.InnerException != null
                ? exception.InnerException.Message : "An unknown error occured.";
        }
    }
}
