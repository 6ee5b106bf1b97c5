/*
 * Maps a settings object to a new provider instance by testing its runtime type against the four
 * known settings types in order. The "is" checks also match subclasses of those types, and any
 * other settings type throws UnreachableCodeException.
 */
using Alsavex.Core.MessagePublishing;
using Alsavex.Core.Validation;
using Alsavex.Messages.Core;

namespace Alsavex.Infrastructure.MessagePublishing
{
    internal static class MessagePublisherFactory
    {
        internal static IMessagePublishingProvider GetProvider(IMessagePublisherSettings settings)
        {
            if (settings is AzureServiceBusQueueMessagePublisherSettings)
                return new AzureServiceBusQueueMessagePublisher();

            if (settings is AzureServiceBusTopicsMessagePublisherSettings)
                return new AzureServiceBusTopicsMessagePublisher();

            if (settings is AzureStorageQueueMessagePublisherSettings)
                return new AzureStorageQueueMessagePublisher();

            if (settings is FtpMessagePublisherSettings)
                return new FtpMessagePublisher();

            throw new UnreachableCodeException();
        }
    }
}
