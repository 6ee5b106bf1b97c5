/*
 * Sends a serialized message to an Azure Service Bus queue whose name the base class derives from
 * the message type, creating the queue first if it is missing. A namespace manager and a queue
 * client are created for each message, so every publish makes an existence check and opens a
 * connection.
 */
using Alsavex.Core.Validation;
using Alsavex.Messages.Core;
using Microsoft.ServiceBus;
using Microsoft.ServiceBus.Messaging;

namespace Alsavex.Infrastructure.MessagePublishing
{
    internal class AzureServiceBusQueueMessagePublisher : BaseAzureMessagePublisher<AzureServiceBusQueueMessagePublisherSettings>
    {
        protected override void SendMessage(string locationName, string messageBody, string messageType,
            AzureServiceBusQueueMessagePublisherSettings settings)
        {
            var namespaceManager = NamespaceManager.CreateFromConnectionString(settings.Connection);

            if (!namespaceManager.QueueExists(locationName))
            {
                // Only a missing queue is created, so existing queues keep their own settings.
                var queueDescription = new QueueDescription(locationName)
                {
                    SupportOrdering = true
                };
                namespaceManager.CreateQueue(queueDescription);
            }

            var queueMessage = new BrokeredMessage(messageBody);
            // The type name goes with the message as a user property, next to the body.
            queueMessage.Properties["OriginalMessageType"] = messageType;

            // The client opens its own messaging connection, which is closed once the message is sent.
            var client = QueueClient.CreateFromConnectionString(settings.Connection, locationName);
            try
            {
                client.Send(queueMessage);
            }
            finally
            {
                // Runs even when Send throws.
                client.Close();
            }
        }

        protected override string LocationPostfix
        {
            // Gives names such as "jobcreatedqueue".
            get { return "Queue"; }
        }
    }
}
