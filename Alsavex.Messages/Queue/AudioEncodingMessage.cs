/*
 * Queue message for encoding a job's audio. Each AudioStream names a source blob, a target blob
 * and the source stream info, and ReferenceVideoDuration carries the video's length alongside
 * them. No validation attributes apply here.
 */
using System;
using System.Collections.Generic;
using Alsavex.Messages.Core;

namespace Alsavex.Messages.Queue
{
    public class AudioEncodingMessage : IHaveBasicJobProperties
    {
        public Guid JobId { get; set; }
        public string TenantId { get; set; }
        public string ExternalId { get; set; }
        public string ExternalType { get; set; }
        public string ExternalProvider { get; set; }
        public TimeSpan ReferenceVideoDuration { get; set; }
        public List<AudioStream> Streams { get; set; }
    }

    public class AudioStream
    {
        public BlobFileLocation SourceFile { get; set; }
        public BlobFileLocation TargetFile { get; set; }
        public AudioStreamInfo Info { get; set; }
    }
}
