using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using NServiceBus;
using NServiceBus.Logging;
using Newtonsoft.Json;
using Alsavex.Core.Encryption;
using Alsavex.Core.Extensions;
using Alsavex.Core.Text;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;
using IEvent = Alsavex.Messages.Events.IEvent;

namespace Alsavex.Infrastructure.NServiceBus
{
    /// <summary>
    /// Turns each message that NServiceBus moves to the error queue into a log entry and a
    /// published event of type T.
    /// </summary>
    public sealed class SubscribeToErrorsNotifications<T> : Core.NServiceBus.ISubscribeToErrorsNotifications<T>, IDisposable
        where T : IFinalError
    {
        /// <summary>
        /// Holds one subscription for each Start call; Stop disposes and clears them.
        /// </summary>
        private readonly List<IDisposable> _unsubscribeStreams = new List<IDisposable>();
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SubscribeToErrorsNotifications<T>));

        /// <summary>
        /// These fields are set by Start and used by the failure handlers, so Start must run before
        /// any failure is handled.
        /// </summary>
        private global::NServiceBus.BusNotifications _busNotifications;
        private global::NServiceBus.IBus _bus;
        private RijndaelStringEncryptionService _encryptionService;

        private bool _disposed;

        public void Start(global::NServiceBus.BusNotifications busNotifications, global::NServiceBus.IBus bus, RijndaelStringEncryptionService encryptionService)
        {
            CheckIfDisposed();

            _busNotifications = busNotifications;
            _bus = bus;
            _encryptionService = encryptionService;
            // ObserveOn(Scheduler.Default) moves each failure onto a pool thread, so LogOnFailure
            // runs apart from the bus thread that raised it.
            _unsubscribeStreams.Add(_busNotifications.Errors.MessageSentToErrorQueue.ObserveOn(Scheduler.Default).Subscribe(LogOnFailure));
        }

        public void Stop()
        {
            CheckIfDisposed();

            foreach (var unsubscribe in _unsubscribeStreams)
                unsubscribe.Dispose();
            _unsubscribeStreams.Clear();
        }

        private void LogOnFailure(global::NServiceBus.Faults.FailedMessage message)
        {
            // An exception thrown here would end the subscription and, on the pool thread, the
            // process; it is logged instead.
            try
            {
                HandleFailure(message.Body, message.Headers, message.Exception);
            }
            catch (Exception exception)
            {
                Logger.Error("No final error event was published for a message sent to the error queue.", exception);
            }
        }

        /// <summary>
        /// Logs the failure in full, then publishes T with the job properties and with the
        /// exception message, body and stack trace cut to fit one shared encrypted budget.
        /// </summary>
        private void HandleFailure(byte[] messageBody, Dictionary<string, string> headers, Exception exception)
        {
            // The body is decoded once and used for both the log and the event.
            var body = GetMessageBody(messageBody);

            LogError(headers, body, exception);

            // Throws if the body isn't JSON; LogOnFailure then logs that no event was published,
            // after the full error has already been logged.
            var properties = TryRetrieveEvent(body);
        
            int futureRemainingBytes;
            // The budget is spent in order: the exception message takes up to 30000 bytes, the
            // body takes what is left, and the stack trace comes last. For example, if the message
            // takes 1000 bytes, the body has 29000. If the message uses the whole budget, the body
            // and stack trace come out empty.
            var message = GetText(exception.ToExceptionMessageString(), 30000, out futureRemainingBytes);
            var publishMessageBody = GetText(body, futureRemainingBytes, out futureRemainingBytes);
            var stackTrace = GetText(exception.ToExceptionString(), futureRemainingBytes, out futureRemainingBytes);

            // The event type T is published with its properties set in this callback.
            _bus.Publish<T>(evt =>
            {
                evt.SetBasicJobProperties(properties);
                evt.ExceptionMessage = message;
                evt.MessageBody = publishMessageBody;
                evt.StackTrace = stackTrace;
            });
        }

        /// <summary>
        /// Builds one multi-line entry with the exception, the body as indented JSON where
        /// possible, the listed headers, and machine, OS and assembly details.
        /// </summary>
        private static void LogError(Dictionary<string, string> headers, string messageBody, Exception exception)
        {
            var body =
                $@"
~~~~~~~~~~~~~~~~~~~~~ Exception ~~~~~~~~~~~~~~~~~~~~~~~~~~~


{exception.ToExceptionString()}


~~~~~~~~~~~~~~~~~~~~~ Message Body ~~~~~~~~~~~~~~~~~~~~~~~~


{FormatJson(messageBody)}


~~~~~~~~~~~~~~~~~~~~~ Message Headers ~~~~~~~~~~~~~~~~~~~~~


{AddNonCriticalMessageHeaders(headers)}


~~~~~~~~~~~~~~~~~~~~~ Environment ~~~~~~~~~~~~~~~~~~~~~~~~~


Machine:          {Environment.MachineName}
OS Version:       {Environment.OSVersion}
Assembly:         {typeof(Const).Assembly.GetName().FullName}
Software Version: {typeof(Const).Assembly.GetName().Version}
";

            Logger.Error(body);
        }

        private static string GetMessageBody(byte[] message)
        {
            // To get rid of the extraneous 0xff pre-fix
            return Encoding.UTF8.GetString(message).Remove(0, 1);
        }

        /// <summary>
        /// Each of the four string fields is decrypted if possible and kept as is if not, so the
        /// event gets plain values whether or not the sender encrypted them. JobId is a Guid and is
        /// never decrypted.
        /// </summary>
        private EventProperties TryRetrieveEvent(string body)
        {
            var eventProperties = JsonConvert.DeserializeObject<EventProperties>(body);

            //Attempt to decrypt all of it

            //Tenant Id
            try { eventProperties.TenantId = _encryptionService.Decrypt(eventProperties.TenantId); }
            catch (Exception) { } //Not encrypted...

            //Always make Tenant Id not empty
            eventProperties.TenantId = eventProperties.TenantId ?? "unknown"; 

            //Job Id
            try { eventProperties.ExternalId = _encryptionService.Decrypt(eventProperties.ExternalId); }
            catch (Exception) { } //Not encrypted...

            //Job Type
            try { eventProperties.ExternalType = _encryptionService.Decrypt(eventProperties.ExternalType); }
            catch (Exception) { } //Not encrypted...

            //Provider
            try { eventProperties.ExternalProvider = _encryptionService.Decrypt(eventProperties.ExternalProvider); }
            catch (Exception) { } //Not encrypted...

            return eventProperties;
        }

        /// <summary>
        /// If the body can't be read as a dictionary of strings, it is logged unchanged.
        /// </summary>
        private static string FormatJson(string body)
        {
            try
            {
                var bodyAsDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(body);
                return JsonConvert.SerializeObject(bodyAsDictionary, Formatting.Indented);
            }
            catch (Exception)
            {
                return body;
            }
        }

        /// <summary>
        /// Only headers named in the list appear, one "key=value" per line, in the order the
        /// dictionary yields them.
        /// </summary>
        private static string AddNonCriticalMessageHeaders(Dictionary<string, string> headers)
        {
            var whitelist = new[]
            {
                "NServiceBus.MessageId",
                "NServiceBus.CorrelationId",
                "NServiceBus.MessageIntent",
                "NServiceBus.Version",
                "NServiceBus.TimeSent",
                "NServiceBus.OriginatingSagaId",
                "NServiceBus.OriginatingSagaType",
                "NServiceBus.EnclosedMessageTypes",
                "NServiceBus.RelatedTo",
                "NServiceBus.ConversationId",
                "WinIdName",
                "NServiceBus.OriginatingMachine",
                "NServiceBus.OriginatingEndpoint",
                "$.diagnostics.originating.hostid",
                "$.diagnostics.hostid",
                "$.diagnostics.hostdisplayname"
            };
            var filtered = headers.Where(pair => whitelist.Contains(pair.Key));
            return string.Join(Environment.NewLine, filtered.Select(kv => kv.Key + "=" + kv.Value));
        }

        /// <summary>
        /// The rules are: a budget smaller than an encrypted empty string (about 49 bytes) gives an
        /// empty string, as no trimmed text could fit it; text under the budget is kept and its size
        /// is subtracted; otherwise the text is trimmed until its encrypted size fits and the
        /// remaining budget becomes 0.
        /// </summary>
        private string GetText(string text, int remainingBytes, out int futureRemainingBytes)
        {
            if (remainingBytes < GetTextSizeInBytes(string.Empty))
            {
                futureRemainingBytes = 0;
                return string.Empty;
            }

            var textSize = GetTextSizeInBytes(text);
            // The test is strict, so text whose encrypted size equals the budget still goes
            // through the trimming loop.
            if (remainingBytes > textSize)
            {
                futureRemainingBytes = remainingBytes - textSize;
                return text;
            }

            var newText = text;
            // The target length starts at the byte budget and drops by 10 on each pass. Each pass
            // trims the already-trimmed text again, until its encrypted size fits the budget.
            var trimLength = remainingBytes;
            do
            {
                newText = newText.TrimString(Math.Max(0, trimLength), "...");
                trimLength -= 10;
                textSize = GetTextSizeInBytes(newText);
            }
            while (remainingBytes < textSize);

            futureRemainingBytes = 0;
            return newText;
        }

        private int GetTextSizeInBytes(string text)
        {
            // Every call encrypts the text, so each pass of the trimming loop costs one
            // encryption.
            return Encoding.UTF8.GetBytes(_encryptionService.Encrypt(text)).GetLength(0); //need encrypt as this is what gets sent over the wire
        }

        private void CheckIfDisposed()
        {
            if (_disposed)
                throw new Exception("Object has been disposed.");
        }

        /// <summary>
        /// Stop ends all subscriptions before the flag is set; after that, Start and Stop throw.
        /// </summary>
        public void Dispose()
        {
            Stop();
            _disposed = true;
        }

        /// <summary>
        /// The target for deserializing the failed body. Only the job fields are read, then passed
        /// to SetBasicJobProperties on the published event.
        /// </summary>
        internal class EventProperties : IEvent, IHaveBasicJobProperties
        {
            public Guid JobId { get; set; }
            public string TenantId { get; set; }
            public string ExternalId { get; set; }
            public string ExternalType { get; set; }
            public string ExternalProvider { get; set; }
        }
    }
}
