/*
 * Queue message for one video encoding task: the source blob and its stream info, a target blob
 * location, codec and optimization settings, and the representations to produce. EncodingId is a
 * second Guid kept next to JobId. No property carries a validation attribute.
 */
using System;
using System.Collections.Generic;
using Alsavex.Messages.Core;

namespace Alsavex.Messages.Queue
{
    public class VideoEncodingMessage : IHaveBasicJobProperties
    {
        public Guid JobId { get; set; }
        public string TenantId { get; set; }
        public string ExternalId { get; set; }
        public string ExternalType { get; set; }
        public string ExternalProvider { get; set; }
        public Guid EncodingId { get; set; }
        public BlobFileLocation SourceFile { get; set; }
        public VideoStreamInfo SourceInfo { get; set; }
        public BlobLocation TargetLocation { get; set; }
        public VideoEncodingSettings EncodingSettings { get; set; }
        public List<VideoRepresentation> TargetRepresentations { get; set; }
    }
}
