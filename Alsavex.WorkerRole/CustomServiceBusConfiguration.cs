/*
 * Supplies NServiceBus with a unicast bus configuration whose message endpoint mapping collection
 * is new and empty, so this configuration routes no message types to endpoints.
 */
using NServiceBus.Config;
using NServiceBus.Config.ConfigurationSource;

// ReSharper disable once CheckNamespace
namespace Alsavex.WorkerRole
{
    public sealed class CustomServiceBusConfiguration :
        IProvideConfiguration<UnicastBusConfig>
    {
        UnicastBusConfig IProvideConfiguration<UnicastBusConfig>.GetConfiguration()
        {
            return new UnicastBusConfig { MessageEndpointMappings = new MessageEndpointMappingCollection() };
        }
    }
}
