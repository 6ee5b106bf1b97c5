/*
 * Sends a serialized message to an Azure Service Bus topic whose name the base class derives from
 * the message type, creating the topic first if it is missing. A namespace manager and a topic
 * client are created for each message, and the type name goes with the message as the
 * "OriginalMessageType" property.
 */
using Microsoft.ServiceBus;
using Microsoft.ServiceBus.Messaging;
using Alsavex.Messages.Core;
using System;

namespace Alsavex.Infrastructure.MessagePublishing
{
    internal class AzureServiceBusTopicsMessagePublisher : BaseAzureMessagePublisher<AzureServiceBusTopicsMessagePublisherSettings>
    {
        protected override void SendMessage(string locationName, string messageBody, string messageType,
            AzureServiceBusTopicsMessagePublisherSettings settings)
        {
            locationName = locationName.ToLower();
            var namespaceManager = NamespaceManager.CreateFromConnectionString(settings.Connection);

            if (!namespaceManager.TopicExists(locationName))
            {
                // Applies only to topics created here: a maximum size of 5120 MB and a default
                // time-to-live of one hour (1 h, 0 min, 0 s). Messages not received within that
                // time expire.
                var topicDescription = new TopicDescription(locationName)
                {
                    MaxSizeInMegabytes = 5120,
                    DefaultMessageTimeToLive = new TimeSpan(1, 0, 0)
                };
                namespaceManager.CreateTopic(topicDescription);
            }

            var queueMessage = new BrokeredMessage(messageBody);
            queueMessage.Properties["OriginalMessageType"] = messageType;

            // The client opens its own messaging connection, which is closed once the message is sent.
            var client = TopicClient.CreateFromConnectionString(settings.Connection, locationName);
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
            // Gives names such as "jobcreatedtopic".
            get { return "Topic"; }
        }
    }
}
