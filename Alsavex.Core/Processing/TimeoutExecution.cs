/*
 * Runs a delegate on a task and waits at most the given timeout for it, throwing TimeoutException
 * when the wait runs out.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Alsavex.Core.Processing
{
    public static class TimeoutExecution
    {
        public static void Execute(Action function, TimeSpan timeout, string message = null)
        {
            var task = Task.Factory.StartNew(function, GetToken());
            ExecuteTask(task, timeout, message);
        }

        public static T Execute<T>(Func<T> function, TimeSpan timeout, string message = null)
        {
            var task = Task.Factory.StartNew(function, GetToken());
            ExecuteTask(task, timeout, message);
            // Read only after the wait succeeded; if the function threw, Task.Wait has already
            // surfaced that as an AggregateException.
            return task.Result;
        }

        private static CancellationToken GetToken()
        {
            return new CancellationTokenSource().Token;
        }

        private static void ExecuteTask(Task task, TimeSpan timeout, string message)
        {
            var cancellationTokenSource = new CancellationTokenSource();

            // The timeout is truncated to whole milliseconds; for 2 seconds and message "Upload."
            // the text is "Could not finish the method within 2000 milliseconds. Upload.".
            if (!task.Wait((int) timeout.TotalMilliseconds, cancellationTokenSource.Token))
            {
                throw new TimeoutException(
                    string.Format("Could not finish the method within {0} milliseconds. ",
                        timeout.TotalMilliseconds) + message);
            }
        }
    }
}
