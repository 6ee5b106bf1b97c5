// Stand-in for Microsoft.ServiceBus.Messaging.QueueClient and TopicClient: Send adds the message to the Azure Storage queue of that name.
using Microsoft.WindowsAzure.Storage.Queue;

namespace Microsoft.ServiceBus.Messaging
{
    public class QueueClient
    {
        private readonly CloudQueue _queue;

        protected QueueClient(string connectionString, string path)
        {
            _queue = StorageQueues.Get(StorageQueues.CreateClient(connectionString), path);
        }

        public static QueueClient CreateFromConnectionString(string connectionString, string path) => new QueueClient(connectionString, path);

        public void Send(BrokeredMessage message) => _queue.AddMessage(new CloudQueueMessage(message.ToEnvelope()));

        /// <summary>
        /// Closes the client's messaging connection; a storage queue keeps none open, so nothing is left to release.
        /// </summary>
        public void Close()
        {
        }
    }

    public class TopicClient : QueueClient
    {
        private TopicClient(string connectionString, string path) : base(connectionString, path)
        {
        }

        public new static TopicClient CreateFromConnectionString(string connectionString, string path) => new TopicClient(connectionString, path);
    }
}
