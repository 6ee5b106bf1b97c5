// Stand-in for Microsoft.ServiceBus.NamespaceManager: each Service Bus queue or topic is an Azure Storage queue of the same name, lower-cased.
using Microsoft.ServiceBus.Messaging;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;

namespace Microsoft.ServiceBus
{
    public class NamespaceManager
    {
        private readonly CloudQueueClient _client;

        private NamespaceManager(string connectionString)
        {
            _client = StorageQueues.CreateClient(connectionString);
        }

        public static NamespaceManager CreateFromConnectionString(string connectionString) => new NamespaceManager(connectionString);

        public bool QueueExists(string path) => StorageQueues.Get(_client, path).Exists();

        public QueueDescription CreateQueue(QueueDescription description)
        {
            StorageQueues.Get(_client, description.Path).Create();
            return description;
        }

        public bool TopicExists(string path) => StorageQueues.Get(_client, path).Exists();

        public TopicDescription CreateTopic(TopicDescription description)
        {
            StorageQueues.Get(_client, description.Path).Create();
            return description;
        }
    }

    internal static class StorageQueues
    {
        /// <summary>
        /// The connection string is an Azure Storage one (UseDevelopmentStorage=true on the emulator).
        /// </summary>
        internal static CloudQueueClient CreateClient(string connectionString) =>
            CloudStorageAccount.Parse(connectionString).CreateCloudQueueClient();

        internal static CloudQueue Get(CloudQueueClient client, string path) => client.GetQueueReference(path.ToLowerInvariant());
    }
}
