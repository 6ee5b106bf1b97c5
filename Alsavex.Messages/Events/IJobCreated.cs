/*
 * Event contract announcing a created job and carrying its settings for content acquisition,
 * pre-processing, DRM processing and publishing, with each storage location given as a provider
 * plus a URI path.
 */
using System.Collections.Generic;
using Alsavex.Messages.Core;

namespace Alsavex.Messages.Events
{
    public interface IJobCreated : IEvent, IMessage, IHaveBasicJobProperties
    {
        List<string> MessagePublisherTypes { get; set; }

        StorageProvider ContentAcquisitionProvider { get; set; }
        string ContentAcquisitionUriPath { get; set; }
        bool ContentMarkedAsEncrypted { get; set; }

        ContentPreProcessingSettings ContentPreProcessing { get; set; }
        DrmContentProcessingSettings ContentProcessing { get; set; }

        StorageProvider ContentPublishingProvider { get; set; }
        string ContentPublishingUriPath { get; set; }
    }
}
