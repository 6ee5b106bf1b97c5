/*
 * Checks how SubscribeToErrorsNotifications turns a message moved to the error queue into a
 * published IFinalJobsError. Each test starts the subscription on a new BusNotifications with a
 * bus that records what is published, raises the error notification through reflection, and waits
 * for the recorded message. One test uses a body whose encrypted size nearly uses up the
 * 30000-byte budget; the other checks that an unreadable body publishes nothing and does not stop
 * the next message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using NServiceBus;
using NServiceBus.Faults;
using Alsavex.Core.Encryption;
using Alsavex.Core.Text;
using Alsavex.Infrastructure.NServiceBus;
using Alsavex.Messages.Events;
using Xunit;

namespace Alsavex.Tests.Publishing
{
    public class ErrorNotificationTests
    {
        /// <summary>
        /// A settable IFinalJobsError that the handler's constructor action fills in.
        /// </summary>
        private class FinalJobsError : IFinalJobsError
        {
            public Guid JobId { get; set; }
            public string TenantId { get; set; }
            public string ExternalId { get; set; }
            public string ExternalType { get; set; }
            public string ExternalProvider { get; set; }
            public string ExceptionMessage { get; set; }
            public string PublicMessage { get; set; }
            public int ErrorCode { get; set; }
            public string StackTrace { get; set; }
            public string MessageBody { get; set; }
        }

        /// <summary>
        /// Records what is published. Publish builds a FinalJobsError whatever T is and casts it
        /// through object, so it works only for a T such as IFinalJobsError that the class
        /// implements; the BlockingCollection lets the test wait with a timeout.
        /// </summary>
        private class PublishingBus : IBus
        {
            public readonly BlockingCollection<FinalJobsError> Published = new BlockingCollection<FinalJobsError>();

            public void Publish<T>(Action<T> messageConstructor)
            {
                var message = new FinalJobsError();
                messageConstructor((T)(object)message);
                Published.Add(message);
            }

            /// <summary>
            /// Sending is not expected here; any call throws and fails the test.
            /// </summary>
            public ICallback Send(object message) => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// The exception message, the body and the stack trace share 30000 bytes measured
        /// encrypted; here the first two leave less than an encrypted empty string takes.
        /// </summary>
        [Fact]
        public void AFailedMessageIsPublishedWithItsDecryptedJobPropertiesWhenLittleOfTheBudgetRemains()
        {
            var encryption = new RijndaelStringEncryptionService(System.Configuration.ConfigurationManager.AppSettings["RijndaelEncryptionKey"], string.Empty);
            // Sizes are counted in UTF-8 bytes of the encrypted text, the same way the budget is
            // measured.
            int Size(string text) => Encoding.UTF8.GetByteCount(encryption.Encrypt(text));
            var exception = new InvalidOperationException("The saga failed.");
            var jobId = Guid.NewGuid();
            // What remains of the 30000 bytes once the encrypted exception message is counted.
            var left = 30000 - Size(exception.ToExceptionMessageString());
            string body = null;
            // Grows the padding one character at a time, from a start below the target, until the
            // encrypted body leaves between 1 and 40 bytes of the remainder; body starts as null
            // so the loop runs at least once.
            for (var padding = left * 3 / 4 - 300; body == null || left - Size(body) < 1 || left - Size(body) > 40; padding++)
                body = JsonConvert.SerializeObject(new { JobId = jobId, TenantId = encryption.Encrypt("tenant1"), ExternalId = "external-1", Padding = new string('x', padding) });

            var notifications = new BusNotifications();
            var bus = new PublishingBus();
            var subscription = new SubscribeToErrorsNotifications<IFinalJobsError>();
            // The subscription is started before the notification is raised.
            subscription.Start(notifications, bus, encryption);
            SendToErrorQueue(notifications, body, exception);

            // Waits up to 30 s for the publish, then disposes the subscription.
            Assert.True(bus.Published.TryTake(out var published, TimeSpan.FromSeconds(30)));
            subscription.Dispose();
            Assert.Equal(jobId, published.JobId);
            Assert.Equal("tenant1", published.TenantId);
            Assert.Equal("external-1", published.ExternalId);
            Assert.Equal("The saga failed.", published.ExceptionMessage);
            // The body is kept whole, while the stack trace, with too little budget left, comes
            // out empty.
            Assert.Equal(body, published.MessageBody);
            Assert.Equal(string.Empty, published.StackTrace);
        }

        [Fact]
        public void AFailedMessageThatIsNoJobEventPublishesNothingAndTheNextOneIsStillPublished()
        {
            var encryption = new RijndaelStringEncryptionService(System.Configuration.ConfigurationManager.AppSettings["RijndaelEncryptionKey"], string.Empty);
            var notifications = new BusNotifications();
            var bus = new PublishingBus();
            var subscription = new SubscribeToErrorsNotifications<IFinalJobsError>();
            subscription.Start(notifications, bus, encryption);
            var jobId = Guid.NewGuid();

            // An unreadable body first, then a valid one. The first message published must belong
            // to the second, so the first published nothing and did not end the subscription.
            SendToErrorQueue(notifications, "not json", new InvalidOperationException("Unreadable."));
            SendToErrorQueue(notifications, JsonConvert.SerializeObject(new { JobId = jobId, TenantId = "tenant1" }), new InvalidOperationException("The saga failed."));

            Assert.True(bus.Published.TryTake(out var published, TimeSpan.FromSeconds(30)));
            subscription.Dispose();
            Assert.Equal(jobId, published.JobId);
        }

        /// <summary>
        /// What the bus stand-in raises after moving a message to the error queue.
        /// </summary>
        private static void SendToErrorQueue(BusNotifications notifications, string body, Exception exception)
        {
            // Reads the non-public SentToErrorQueue field of the Errors notifications and calls
            // its OnNext with a FailedMessage, the path the subscription listens on.
            var sentToErrorQueue = typeof(ErrorsNotifications).GetField("SentToErrorQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notifications.Errors);
            sentToErrorQueue.GetType().GetMethod("OnNext").Invoke(sentToErrorQueue, new object[]
            {
                new FailedMessage(new Dictionary<string, string>(), Encoding.UTF8.GetBytes("\uFEFF" + body), exception)
            });
        }
    }
}
