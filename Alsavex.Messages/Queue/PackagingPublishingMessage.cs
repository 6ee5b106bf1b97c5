using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Core;
using Alsavex.Messages.Validation;

namespace Alsavex.Messages.Queue
{
    /// <summary>
    /// Queue message for packaging and publishing; audio and video lists are required, subtitles
    /// are not.
    /// </summary>
    public class PackagingPublishingMessage : IHaveBasicJobProperties
    {
        public Guid JobId { get; set; }
        public string TenantId { get; set; }
        public string ExternalId { get; set; }
        public string ExternalType { get; set; }
        public string ExternalProvider { get; set; }

        /// <summary>
        /// Required fails only on null; an empty list still passes.
        /// </summary>
        [Required]
        public List<BlobFileLocation> VideoFiles { get; set; }
        [Required]
        public List<EncodedFile> AudioFiles { get; set; }
        public List<EncodedFile> SubtitleFiles { get; set; }
        /// <summary>
        /// Set the Guid key id used as content encryption key id (Optional, when no content encryption happens). 
        /// </summary>
        public Guid? KeyId { get; set; }
        /// <summary>
        /// Optional base64 encoded content encryption key
        /// </summary>
        public string Base64ContentKey { get; set; }

        /// <summary>
        /// Nested validation reaches the publish target's provider and path.
        /// </summary>
        [Required, ValidateObject]
        public ContentLocationSettings PublishSettings { get; set; }
        public VideoStreamInfo SourceVideoStreamInfo { get; set; }
        public List<AudioStreamInfo> SourceAudioStreamInfos { get; set; }
    }
}
