/*
 * Supplies NServiceBus with code-based settings in place of config-file sections: a transport
 * setting limiting how messages are processed, and a routing table mapping event types to the
 * endpoints that own them. The bus asks this provider for each section when it starts. The section
 * types are kept apart through separate interface implementations. Each call builds a new object,
 * and no state is shared between calls.
 */
using NServiceBus.Config;
using NServiceBus.Config.ConfigurationSource;

namespace Alsavex.JobsWorkerRole
{
    /// <summary>
    /// One class serves two configuration sections. Both interfaces declare a parameterless
    /// GetConfiguration that differs only by return type, and C# cannot overload on return type
    /// alone. So one method is public and the other is explicit.
    /// </summary>
    public sealed class CustomServiceBusConfiguration : IProvideConfiguration<UnicastBusConfig>, IProvideConfiguration<TransportConfig>
    {
        /// <summary>
        /// Public implementation for the TransportConfig section, reached directly or through
        /// IProvideConfiguration&lt;TransportConfig&gt;.
        /// </summary>
        public TransportConfig GetConfiguration()
        {
            // A concurrency level of 1 makes this endpoint handle messages one at a time, so
            // handlers for the same job never run in parallel. The throughput setting caps the
            // rate at 1000 messages per second.
            return new TransportConfig
            {
                MaximumConcurrencyLevel = 1,
                MaximumMessageThroughputPerSecond = 1000
            };

        }

        /// <summary>
        /// Explicit implementation, reachable only through an
        /// IProvideConfiguration&lt;UnicastBusConfig&gt; reference, which is how the bus requests
        /// it.
        /// </summary>
        UnicastBusConfig IProvideConfiguration<UnicastBusConfig>.GetConfiguration()
        {
            // Every mapping below uses this namespace string of MediaType as its AssemblyName, so
            // all listed event interfaces are resolved from the same assembly name.
            var assemblyName = typeof(Alsavex.Messages.MediaType).Namespace;
            // The namespace of JobsSaga serves as the endpoint name for the six events this worker
            // itself owns.
            string endPointName = typeof(JobsSaga).Namespace;

            // Each mapping names the endpoint that owns one event type, so subscriptions for that
            // type go to that endpoint's queue. Of the fourteen entries, six go to endPointName,
            // three to the acquisition role, two to the encoding role and three to the packaging
            // and publishing role.
            return new UnicastBusConfig
            {
                
                MessageEndpointMappings = new MessageEndpointMappingCollection
                {
                    new MessageEndpointMapping
                    {
                        // A new event type needs its own entry with the same AssemblyName and its
                        // owner's endpoint name. Without an entry, the bus has no owner to route
                        // that type's subscription to.
                        AssemblyName = assemblyName,
                        Endpoint = endPointName,
                        TypeFullName = typeof(Alsavex.Messages.Events.IJobCreated).FullName
                    },
                    new MessageEndpointMapping
                    {
                        AssemblyName = assemblyName,
                        Endpoint = endPointName,
                        TypeFullName = typeof(Alsavex.Messages.Events.IEncodingProgress).FullName
                    },

                    new MessageEndpointMapping
                    {
                        AssemblyName = assemblyName,
                        Endpoint = endPointName,
                        TypeFullName = typeof(Alsavex.Messages.Events.IVideoEncodingStarted).FullName
                    },

                    new MessageEndpointMapping
                    {
                        AssemblyName = assemblyName,
                        Endpoint = endPointName,
                        TypeFullName = typeof(Alsavex.Messages.Events.IAudioEncodingStarted).FullName
                    },

                    new MessageEndpointMapping
                    {
                        AssemblyName = assemblyName,
                        Endpoint = endPointName,
                        TypeFullName = typeof(Alsavex.Messages.Events.IJobSuccess).FullName
                    },

                    new MessageEndpointMapping
                    {
                        AssemblyName = assemblyName,
                        Endpoint = endPointName,
                        TypeFullName = typeof(Alsavex.Messages.Events.IFinalJobsError).FullName
                    },
                    new MessageEndpointMapping
                    {
                        AssemblyName = assemblyName,
                        Endpoint = "Alsavex.AcquisitionWorkerRole",
                        TypeFullName = typeof(Alsavex.Messages.Events.IContentAcquired).FullName
                    },
                    new MessageEndpointMapping
                    {
                        AssemblyName = assemblyName,
                        Endpoint = "Alsavex.AcquisitionWorkerRole",
                        TypeFullName = typeof(Alsavex.Messages.Events.IContentMapped).FullName
                    },
                    new MessageEndpointMapping
                    {
                        AssemblyName = assemblyName,
                        Endpoint = "Alsavex.AcquisitionWorkerRole",
                        TypeFullName = typeof(Alsavex.Messages.Events.IContentPreProcessed).FullName
                    },
                    new MessageEndpointMapping
                    {
                        AssemblyName = assemblyName,
                        Endpoint = "Alsavex.EncodingWorkerRole",
                        TypeFullName = typeof(Alsavex.Messages.Events.IVideoStreamsEncoded).FullName
                    },

                    new MessageEndpointMapping
                    {
                        AssemblyName = assemblyName,
                        Endpoint = "Alsavex.EncodingWorkerRole",
                        TypeFullName = typeof(Alsavex.Messages.Events.IAudioStreamsEncoded).FullName
                    },
                    new MessageEndpointMapping
                    {
                        AssemblyName = assemblyName,
                        Endpoint = "Alsavex.PackagingPublishingWorkerRole",
                        TypeFullName = typeof(Alsavex.Messages.Events.IContentProtected).FullName
                    },
                    new MessageEndpointMapping
                    {
                        AssemblyName = assemblyName,
                        Endpoint = "Alsavex.PackagingPublishingWorkerRole",
                        TypeFullName = typeof(Alsavex.Messages.Events.IContentPackaged).FullName
                    },
                    new MessageEndpointMapping
                    {
                        AssemblyName = assemblyName,
                        Endpoint = "Alsavex.PackagingPublishingWorkerRole",
                        TypeFullName = typeof(Alsavex.Messages.Events.IContentPublished).FullName
                    },
                }
            };
        }
    }
}
