/*
 * Holds the local files ready after preprocessing: the moved video file, plus one prepared audio
 * and subtitle file per language whose preparation succeeded.
 */
using System.Collections.Generic;
using Alsavex.Messages.Core;

namespace Alsavex.AcquisitionWorkerRole
{
    internal class ProcessedContent
    {
        internal LocalStream<VideoStreamInfo> VideoStream { get; set; }
        internal List<LocalStream<AudioStreamInfo>> AudioStreams { get; } = new List<LocalStream<AudioStreamInfo>>();
        internal List<LocalStream<SubtitleStreamInfo>> SubtitleStreams { get; } = new List<LocalStream<SubtitleStreamInfo>>();
    }
}
