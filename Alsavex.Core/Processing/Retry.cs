/*
 * Runs a delegate until it succeeds, waiting a fixed delay between attempts and rethrowing once
 * the retry budget is spent or an exception is judged non-transient. All overloads funnel into
 * ExecuteAsync<T>: the synchronous ones wrap their delegate and hand the resulting task to the
 * Await extension, and the Task-returning overload supplies a dummy 0 result.
 */
using System;
using System.Threading.Tasks;
using Alsavex.Core.Extensions;
using Alsavex.Core.Logging;

namespace Alsavex.Core.Processing
{
    /// <summary>
    /// Based on: http://codereview.stackexchange.com/questions/65446/evaluate-expression-multiple-times-until-wait-time-or-try-count-is-exceeded/65789#65789
    /// </summary>
    public static class Retry
    {
        /// <summary>
        /// <para>
        /// Returns the result of the function call or throws the first exception caused by the scenarios specified
        /// by <see cref="T:maxRetries"/> and <see cref="T:isTransient"/>.
        /// </para>
        /// </summary>
        /// <returns>The result of <see cref="T:func"/></returns>
        public static T Execute<T>(
            Func<T> func,
            Func<Exception, bool> isTransient = null,
            int maxRetries = 3,
            int delayInMilliseconds = 250,
            IRetriedFunctionLog logger = null
        )
        {
            // func runs inside the async lambda, so a synchronous throw faults the task and is
            // caught by the retry loop like any other failure.
            return
                ExecuteAsync(async () => await Task.FromResult(func()), isTransient, maxRetries, delayInMilliseconds,
                    logger).Await();
        }

        public static void Execute(
            Action action,
            Func<Exception, bool> isTransient = null,
            int maxRetries = 3,
            int delayInMilliseconds = 250,
            IRetriedFunctionLog logger = null
        )
        {
            ExecuteAsync(async () =>
            {
                action();
                return await Task.FromResult(0);
            }, isTransient, maxRetries, delayInMilliseconds, logger).Await();
        }

        public static async Task<T> ExecuteAsync<T>(
            Func<Task<T>> func,
            Func<Exception, bool> isTransient = null,
            int maxRetries = 3,
            int delayInMilliseconds = 250,
            IRetriedFunctionLog logger = null
        )
        {
            var currentRetry = 0;
            while (true)
            {
                try
                {
                    return await func();
                }
                catch (Exception ex)
                {
                    currentRetry++;

                    if (logger != null)
                    {
                        // The logger is told false when no isTransient predicate is given, even
                        // though such failures are still retried.
                        var isFuncTransient = false;
                        if (isTransient != null) isFuncTransient = isTransient(ex);
                        logger.Log(ex, isFuncTransient, currentRetry);
                    }

                    // With maxRetries 3, failures on calls one to three raise currentRetry to 3 at
                    // most and are retried; a fourth failure makes it 4 and rethrows, so at most
                    // four calls run. A non-transient exception rethrows at once, and throw keeps
                    // the original stack trace.
                    if (currentRetry > maxRetries || (isTransient != null && !isTransient(ex))) throw;
                }

                // Reached only after a caught failure that is going to be retried.
                await Task.Delay(delayInMilliseconds); // wait x milliseconds
            }
        }

        public static async Task ExecuteAsync(
            Func<Task> func,
            Func<Exception, bool> isTransient = null,
            int maxRetries = 3,
            int delayInMilliseconds = 250,
            IRetriedFunctionLog logger = null
        )
        {
            await ExecuteAsync(async () =>
            {
                await func();
                return await Task.FromResult(0);
            }, isTransient, maxRetries, delayInMilliseconds, logger);
        }
    }
}
