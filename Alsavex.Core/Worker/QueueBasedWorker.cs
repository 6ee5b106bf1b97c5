using System;
using System.Threading;
using System.Threading.Tasks;
using Alsavex.Core.Logging;
using Alsavex.Core.NServiceBus;
using Alsavex.Core.Processing;
using Alsavex.Core.Queue;
using Alsavex.Core.Validation;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;

namespace Alsavex.Core.Worker
{
    /// <summary>
    /// Base of the workers that take their jobs from a storage queue: one message is one job, and
    /// a job that fails ends in the worker's final error event.
    /// </summary>
    public abstract class QueueBasedWorker
    {
        /// <summary>
        /// How often each acquisition step is retried.
        /// </summary>
        protected static class Step
        {
            public const int DownloadFiles = 3;
            public const int PrepareFiles = 1;
            public const int StoreFiles = 3;
        }

        /// <summary>
        /// Takes the next message and runs the work on it, keeping the message's lease while the
        /// work sends heartbeats. A finished job's message is deleted; a failed one is reported
        /// through the notifier and deleted too; on shutdown the message goes back to the queue.
        /// Returns false when the queue was empty.
        /// </summary>
        protected async Task<bool> StartWorkIfThereIsAnyMessage<TMessage, TError>(
            IMessageQueuer<TMessage> messageQueuer,
            Func<TMessage, ProcessingToken, Task> work,
            ITransactionLogger transactionLogger,
            IPublishOnlyServiceBus publishOnlyServiceBus,
            IFinalErrorNotifier<TError> finalErrorNotifier,
            CancellationToken cancellationToken)
            where TMessage : IHaveBasicJobProperties
            where TError : IFinalError
        {
            ICloudMessage<TMessage> cloudMessage = null;
            var token = new ProcessingToken(
                wait => cloudMessage == null
                    ? Task.FromResult(0)
                    : messageQueuer.KeepLease(cloudMessage, wait ?? messageQueuer.DefaultVisibilityTimeout, ProcessingToken.None),
                cancellationToken);

            cloudMessage = await messageQueuer.GetNextMessage(token);
            if (cloudMessage == null)
                return false;

            var message = cloudMessage.Object;
            transactionLogger.BeginTransaction(message);
            try
            {
                await work(message, token);
                await messageQueuer.DeleteMessage(cloudMessage, ProcessingToken.None);
                transactionLogger.FinishWithSuccess(message);
            }
            catch (Exception exception) when (cancellationToken.IsCancellationRequested && IsCancellation(exception))
            {
                transactionLogger.Warn(message, "The work was cancelled; the message goes back to the queue.");
                await messageQueuer.ReturnMessage(cloudMessage, ProcessingToken.None);
                transactionLogger.FinishWithFailure(message);
            }
            catch (Exception exception)
            {
                transactionLogger.Fatal(message, $"The work failed: {exception.Message}", exception);
                finalErrorNotifier.Handle(message, exception);
                await messageQueuer.DeleteMessage(cloudMessage, ProcessingToken.None);
                transactionLogger.FinishWithFailure(message);
            }

            return true;
        }

        /// <summary>
        /// Runs the function, retrying it up to maxRetries times unless it fails with a
        /// NoRetriesException or is cancelled.
        /// </summary>
        protected static T ExecuteAndRetry<T>(Func<T> function, int maxRetries, IRetryLogger retryLogger, string functionName)
        {
            return Retry.Execute(function, IsTransient, maxRetries, logger: GetLogger(retryLogger, functionName));
        }

        protected static Task<T> ExecuteAndRetryAsync<T>(Func<Task<T>> function, int maxRetries, IRetryLogger retryLogger, string functionName)
        {
            return Retry.ExecuteAsync(function, IsTransient, maxRetries, logger: GetLogger(retryLogger, functionName));
        }

        private static IRetriedFunctionLog GetLogger(IRetryLogger retryLogger, string functionName)
        {
            var logger = retryLogger?.GetLogger();
            if (logger != null)
                logger.FunctionName = functionName;
            return logger;
        }

        private static bool IsTransient(Exception exception)
        {
            var cause = Unwrap(exception);
            return !(cause is NoRetriesException || cause is OperationCanceledException);
        }

        private static bool IsCancellation(Exception exception)
        {
            return Unwrap(exception) is OperationCanceledException;
        }

        private static Exception Unwrap(Exception exception)
        {
            while (exception is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
                exception = aggregate.InnerException;
            return exception;
        }
    }
}
