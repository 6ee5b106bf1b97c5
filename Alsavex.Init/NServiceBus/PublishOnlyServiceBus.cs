/*
 * Wraps an NServiceBus bus behind IPublishOnlyServiceBus. Publish forwards the event-building
 * action to the IBus, and Dispose disposes the IStartableBus passed in alongside it.
 */
namespace Alsavex.Init.NServiceBus
{
    using System;
    using Core.NServiceBus;
    using global::NServiceBus;

    internal class PublishOnlyServiceBus : IPublishOnlyServiceBus
    {
        protected readonly IStartableBus StartableBus;
        protected readonly IBus ServiceBus;

        public PublishOnlyServiceBus(IStartableBus startableBus, IBus serviceBus)
        {
            StartableBus = startableBus;
            ServiceBus = serviceBus;
        }

        public void Publish<TEvent>(Action<TEvent> messageConstructor)
        {
            ServiceBus.Publish(messageConstructor);
        }

        public void Dispose()
        {
            // Only the startable bus is disposed; the IBus is not disposed separately, and a null
            // startable bus is skipped.
            StartableBus?.Dispose();
        }
    }
}
