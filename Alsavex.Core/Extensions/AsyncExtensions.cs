/*
 * Extension methods that either block until a task finishes or poll it while sending heartbeats
 * through a processing token.
 */
using System;
using System.Threading.Tasks;
using Alsavex.Core.Processing;

namespace Alsavex.Core.Extensions
{
    public static class AsyncExtensions
    {
        public static void Await(this Task task)
        {
            // GetAwaiter().GetResult() rethrows the task's own exception, not an
            // AggregateException wrapper.
            task.GetAwaiter().GetResult();
        }
        public static T Await<T>(this Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }
        public static async Task AwaitAndSendHeartbeats(this Task task, ProcessingToken token, TimeSpan? delay = default(TimeSpan?), Action onCancellation = null)
        {
            // With no delay given, the loop checks the task and sends a heartbeat about once a
            // second.
            var waitDelay = delay ?? TimeSpan.FromSeconds(1);

            while (!task.IsCompleted)
            {
                // WhenAny ends the wait on cancellation without throwing, so onCancellation runs.
                await Task.WhenAny(Task.Delay(waitDelay, token.CancellationToken));
                if (token.CancellationToken.IsCancellationRequested)
                {
                    onCancellation?.Invoke();
                    // The callback has already run by the time the token throws.
                    token.ThrowIfCancellationRequested();
                }
                await token.SendHeartbeatAsync();
            }

            if (task.IsFaulted)
                throw task.Exception ?? new Exception("Could not finish the task for an unkown reason.");
            if (task.IsCanceled)
                throw new TaskCanceledException(task);
        }
    }
}
