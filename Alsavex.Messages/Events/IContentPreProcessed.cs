/*
 * Event raised after pre-processing: the blob-stored video, audio and subtitle streams with their
 * typed info, all required and marked internal, plus the audio and subtitle language lists, which
 * are not marked internal.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Core;

namespace Alsavex.Messages.Events
{
    public interface IContentPreProcessed : IEvent
    {
        [Required, InternalMessageProperty]
        BlobStream<VideoStreamInfo> VideoStream { get; set; }
        [Required, InternalMessageProperty]
        List<BlobStream<AudioStreamInfo>> AudioStreams { get; set; }
        [Required, InternalMessageProperty]
        List<BlobStream<SubtitleStreamInfo>> SubtitleStreams { get; set; }
        List<string> AudioLanguages { get; set; }
        List<string> SubtitleLanguages { get; set; }
    }
}
