/*
 * Adds a serialized message to an Azure Storage queue whose name the base class derives from the
 * message type, creating the queue if needed. Only the body is sent; the message type name isn't
 * passed on.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Alsavex.Messages.Core;

namespace Alsavex.Infrastructure.MessagePublishing
{
    internal class AzureStorageQueueMessagePublisher : BaseAzureMessagePublisher<AzureStorageQueueMessagePublisherSettings>
    {
        protected override void SendMessage(string locationName, string messageBody, string messageType,
            AzureStorageQueueMessagePublisherSettings settings)
        {
            // Storage queue names must be lowercase.
            locationName = locationName.ToLower();
            CloudStorageAccount storageAccount = CloudStorageAccount.Parse(settings.Connection);
            CloudQueueClient queueClient = storageAccount.CreateCloudQueueClient();
            CloudQueue queue = queueClient.GetQueueReference(locationName);
            // Runs on every publish, so each message costs an extra round trip.
            queue.CreateIfNotExists();

            //Add a new message to the queue
            queue.AddMessage(new CloudQueueMessage(messageBody));
        }

        protected override string LocationPostfix
        {
            get { return "Queue"; }
        }
    }
}
