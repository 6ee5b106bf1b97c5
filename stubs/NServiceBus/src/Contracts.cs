// Stand-in for NServiceBus 5.x contracts (NServiceBus, NServiceBus.MessageMutator, NServiceBus.Faults): the bus, handlers, mutators, startables and error notifications.
using System;
using System.Collections.Generic;

namespace NServiceBus
{
    public interface ISendOnlyBus : IDisposable
    {
        void Publish<T>(Action<T> messageConstructor);
        ICallback Send(object message);
    }

    public interface IBus : ISendOnlyBus
    {
    }

    public interface IStartableBus : IBus
    {
        IBus Start();
    }

    public interface ICallback
    {
    }

    public interface IHandleMessages<T>
    {
        void Handle(T message);
    }

    public interface IWantToRunWhenBusStartsAndStops
    {
        void Start();
        void Stop();
    }

    /// <summary>What the retry policy sees of a failed message.</summary>
    public class TransportMessage
    {
        internal TransportMessage(Dictionary<string, string> headers)
        {
            Headers = headers;
        }

        public Dictionary<string, string> Headers { get; }
    }

    public class BusNotifications
    {
        public ErrorsNotifications Errors { get; } = new ErrorsNotifications();
    }

    public class ErrorsNotifications
    {
        internal readonly Notifications<Faults.FailedMessage> SentToErrorQueue = new Notifications<Faults.FailedMessage>();

        /// <summary>Raised after a message that kept failing has been moved to the error queue.</summary>
        public IObservable<Faults.FailedMessage> MessageSentToErrorQueue => SentToErrorQueue;
    }

    internal class Notifications<T> : IObservable<T>
    {
        private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (_observers) _observers.Add(observer);
            return new Unsubscriber(() => { lock (_observers) _observers.Remove(observer); });
        }

        public void OnNext(T value)
        {
            IObserver<T>[] observers;
            lock (_observers) observers = _observers.ToArray();
            foreach (var observer in observers) observer.OnNext(value);
        }

        private class Unsubscriber : IDisposable
        {
            private readonly Action _unsubscribe;
            public Unsubscriber(Action unsubscribe) { _unsubscribe = unsubscribe; }
            public void Dispose() => _unsubscribe();
        }
    }
}

namespace NServiceBus.Faults
{
    public class FailedMessage
    {
        public FailedMessage(Dictionary<string, string> headers, byte[] body, Exception exception)
        {
            Headers = headers;
            Body = body;
            Exception = exception;
        }

        public Dictionary<string, string> Headers { get; }
        public byte[] Body { get; }
        public Exception Exception { get; }
    }
}

namespace NServiceBus.MessageMutator
{
    /// <summary>Runs on every outgoing message before it is sent and every incoming one before its handlers.</summary>
    public interface IMessageMutator
    {
        object MutateOutgoing(object message);
        object MutateIncoming(object message);
    }
}
