/*
 * Drives QueueBasedWorker.StartWorkIfThereIsAnyMessage against an in-memory queue that records its
 * lease, delete and return calls, with a notifier that keeps the last final error. The Worker
 * subclass exposes the base class's protected start and retry methods, so the work delegates can
 * retry from inside a job. Heartbeats sent through the processing token show up as lease calls,
 * which is how the first test sees that the work ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Alsavex.Core.Logging;
using Alsavex.Core.NServiceBus;
using Alsavex.Core.Processing;
using Alsavex.Core.Queue;
using Alsavex.Core.Validation;
using Alsavex.Core.Worker;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;
using Alsavex.Messages.Queue;
using Xunit;

namespace Alsavex.Tests.Core
{
    public class QueueBasedWorkerTests
    {
        [Fact]
        public async Task AFinishedJobIsDeletedAndAFailedOneReportedAndDeleted()
        {
            var queue = new Queue();
            var notifier = new Notifier();
            var worker = new Worker();

            // An empty queue yields a null message, and Run reports false without recording any
            // queue call.
            Assert.False(await worker.Run(queue, notifier, (m, t) => Task.FromResult(0)));

            queue.Messages.Enqueue(new AcquisitionMessage { JobId = Guid.NewGuid() });
            var attempts = 0;
            // The heartbeat records "lease". The retried function throws TimeoutException once and
            // returns on its second attempt, so the job finishes and is deleted with no error
            // reported.
            Assert.True(await worker.Run(queue, notifier, async (m, t) => { await t.SendHeartbeatAsync(); worker.Retried(() => ++attempts < 2 ? throw new TimeoutException() : attempts); }));
            Assert.Equal(new[] { "lease", "delete" }, queue.Calls);
            Assert.Null(notifier.Exception);

            queue.Calls.Clear();
            queue.Messages.Enqueue(new AcquisitionMessage { JobId = Guid.NewGuid() });
            attempts = 0;
            // NoRetriesException ends retrying after one attempt. The error goes to the notifier
            // and the message is still deleted, with no lease because no heartbeat was sent.
            Assert.True(await worker.Run(queue, notifier, (m, t) => { worker.Retried<int>(() => { attempts++; throw new NoRetriesException("no", "no"); }); return Task.FromResult(0); }));
            Assert.Equal(1, attempts);
            Assert.IsType<NoRetriesException>(notifier.Exception);
            Assert.Equal(new[] { "delete" }, queue.Calls);
        }

        [Fact]
        public void AFailureWithoutRetriesIsReportedWithItsPublicTextOnly()
        {
            var inner = new NoRetriesException("private detail", "Public reason.");

            Assert.Equal("private detail", inner.Message);
            // The public message joins the outer public text and the inner NoRetriesException's
            // public text with a space. An inner exception of another type adds nothing, and
            // Message keeps the private text.
            Assert.Equal("Could not finish. Public reason.", new NoRetriesException("outer detail", "Could not finish.", inner).GetPublicMessage());
            Assert.Equal("Could not finish.", new NoRetriesException("outer detail", "Could not finish.", new IOException("host detail")).GetPublicMessage());
        }

        [Fact]
        public async Task ACancelledJobGoesBackToTheQueue()
        {
            var queue = new Queue();
            var notifier = new Notifier();
            queue.Messages.Enqueue(new AcquisitionMessage { JobId = Guid.NewGuid() });

            // The work waits until the token given to Run cancels after 100 ms. The message is
            // then returned to the queue rather than deleted, and the cancellation is not reported
            // as an error.
            Assert.True(await new Worker().Run(queue, notifier, (m, t) => Task.Delay(-1, t.CancellationToken), new CancellationTokenSource(100).Token));
            Assert.Equal(new[] { "return" }, queue.Calls);
            Assert.Null(notifier.Exception);
        }

        private class Worker : QueueBasedWorker
        {
            /// <summary>
            /// Returns whether a message was taken from the queue.
            /// </summary>
            public Task<bool> Run(Queue queue, Notifier notifier, Func<AcquisitionMessage, ProcessingToken, Task> work, CancellationToken token = default(CancellationToken))
                => StartWorkIfThereIsAnyMessage(queue, work, new Logger(), null, notifier, token);

            /// <summary>
            /// Retries under the DownloadFiles step with the label "step"; the base class decides
            /// which exceptions are retried.
            /// </summary>
            public T Retried<T>(Func<T> function) => ExecuteAndRetry(function, Step.DownloadFiles, null, "step");
        }

        private class Queue : IMessageQueuer<AcquisitionMessage>
        {
            public readonly Queue<AcquisitionMessage> Messages = new Queue<AcquisitionMessage>();
            public readonly List<string> Calls = new List<string>();
            public TimeSpan DefaultVisibilityTimeout => TimeSpan.FromMinutes(1);
            /// <summary>
            /// Adding messages is not part of these tests and throws.
            /// </summary>
            public Task<ICloudMessage<AcquisitionMessage>> AddMessage(AcquisitionMessage message, ProcessingToken token) => throw new NotSupportedException();
            /// <summary>
            /// Returning null when the queue is empty is how the worker learns there is no message.
            /// </summary>
            public Task<ICloudMessage<AcquisitionMessage>> GetNextMessage(ProcessingToken token)
                => Task.FromResult<ICloudMessage<AcquisitionMessage>>(Messages.Count == 0 ? null : new Message { Object = Messages.Dequeue() });
            public Task DeleteMessage(ICloudMessage<AcquisitionMessage> cloudMessage, ProcessingToken token) => Call("delete");
            public Task KeepLease(ICloudMessage<AcquisitionMessage> cloudMessage, TimeSpan timespan, ProcessingToken token) => Call("lease");
            public Task ReturnMessage(ICloudMessage<AcquisitionMessage> cloudMessage, ProcessingToken token) => Call("return");
            private Task Call(string name) { Calls.Add(name); return Task.FromResult(0); }
        }

        private class Message : ICloudMessage<AcquisitionMessage>
        {
            public AcquisitionMessage Object { get; set; }
            public string MessageId => "1";
        }

        private class Notifier : IFinalErrorNotifier<IFinalContentAcquisitionError>
        {
            /// <summary>
            /// Holds only the latest exception; null means nothing was reported.
            /// </summary>
            public Exception Exception;
            public void Handle(IHaveBasicJobProperties item, Exception exception) => Exception = exception;
        }

        private class Logger : ITransactionLogger
        {
            public void Info(IHaveBasicJobProperties job, string message) { }
            public void Info(Guid jobId, string message) { }
            public void Warn(IHaveBasicJobProperties job, string message) { }
            public void Warn(Guid jobId, string message) { }
            public void Error(IHaveBasicJobProperties job, string message, Exception exception) { }
            public void Error(Guid jobId, string message, Exception exception) { }
            public void Trace(IHaveBasicJobProperties job, string message) { }
            public void Trace(Guid jobId, string message) { }
            public void Fatal(IHaveBasicJobProperties job, string message, Exception exception) { }
            public void Fatal(Guid jobId, string message, Exception exception) { }
            public void BeginTransaction(IHaveBasicJobProperties job) { }
            public void BeginTransaction(Guid jobId) { }
            public void FinishWithSuccess(IHaveBasicJobProperties job) { }
            public void FinishWithSuccess(Guid jobId) { }
            public void FinishWithFailure(IHaveBasicJobProperties job) { }
            public void FinishWithFailure(Guid jobId) { }
        }
    }
}
