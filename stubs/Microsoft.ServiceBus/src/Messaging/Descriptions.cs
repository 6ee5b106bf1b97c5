// Stand-in for Microsoft.ServiceBus.Messaging.QueueDescription and TopicDescription (the settings the publishers pass).
using System;

namespace Microsoft.ServiceBus.Messaging
{
    public class QueueDescription
    {
        public QueueDescription(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public bool SupportOrdering { get; set; }
    }

    public class TopicDescription
    {
        public TopicDescription(string path)
        {
            Path = path;
        }

        public string Path { get; }
        /// <summary>
        /// Starts at 0 here; Service Bus defaults to 1024.
        /// </summary>
        public long MaxSizeInMegabytes { get; set; }
        public TimeSpan DefaultMessageTimeToLive { get; set; }
    }
}
