/*
 * Sends an already formatted message body, with its type and type name, using one publisher's
 * settings.
 */
using Alsavex.Messages.Core;

namespace Alsavex.Core.MessagePublishing
{
    public interface IMessagePublishingProvider
    {
        void Publish(string messageBody, System.Type messageType, string messageTypeName, IMessagePublisherSettings publisherSettings);
    }
}
