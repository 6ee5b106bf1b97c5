/*
 * Pairs a deserialized job with its Azure queue message and holds the two pop receipts before the
 * current one, so a delete can still be retried after lease renewals.
 */
using Microsoft.WindowsAzure.Storage.Queue;
using Alsavex.Core.Queue;
using Alsavex.Messages.Core;

namespace Alsavex.Infrastructure.Queue
{
    internal class AzureCloudMessage<T> : ICloudMessage<T> where T : IHaveBasicJobProperties
    {
        public T Object { get; set; }

        public virtual string MessageId => Message?.Id;

        internal CloudQueueMessage Message { get; set; }

        public string PastPopReceipt { get; set; }

        public string SecondPastPopReceipt { get; set; } 
    }
}
