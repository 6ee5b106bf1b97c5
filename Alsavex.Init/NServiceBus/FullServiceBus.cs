/*
 * Adds Send to the publish-only wrapper, passing the message to the wrapped IBus, so a single
 * object serves callers of both IPublishOnlyServiceBus and IFullServiceBus.
 */
namespace Alsavex.Init.NServiceBus
{
    using Core.NServiceBus;
    using global::NServiceBus;

    internal class FullServiceBus : PublishOnlyServiceBus, IFullServiceBus
    {
        public FullServiceBus(IStartableBus startableBus, IBus serviceBus) : base(startableBus, serviceBus)
        {
        }

        public void Send(object message)
        {
            ServiceBus.Send(message);
        }
    }
}
