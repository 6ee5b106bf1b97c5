using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.WindowsAzure.Storage;

namespace Alsavex.Tests.Infrastructure
{
    /// <summary>
    /// Reads the emulator's queues, which other tests and earlier runs share: takes the first
    /// message that matches, deletes it, and leaves the others.
    /// </summary>
    internal static class StorageQueues
    {
        internal static readonly string Connection = System.Configuration.ConfigurationManager.AppSettings["AzureStorageAccount"];

        internal static string Take(string queueName, Func<string, bool> matches, int timeoutSeconds = 60)
        {
            var queue = CloudStorageAccount.Parse(Connection).CreateCloudQueueClient().GetQueueReference(queueName);
            queue.CreateIfNotExists();
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(timeoutSeconds))
            {
                foreach (var message in queue.GetMessages(32, TimeSpan.FromSeconds(2)))
                {
                    if (!matches(message.AsString)) continue;
                    queue.DeleteMessage(message);
                    return message.AsString;
                }
                Thread.Sleep(500);
            }
            throw new TimeoutException($"No matching message arrived on queue {queueName}.");
        }
    }
}
