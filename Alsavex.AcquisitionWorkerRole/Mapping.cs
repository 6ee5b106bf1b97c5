/*
 * MappingResult holds the chosen video, audio and subtitle candidates plus the full pre-mapping
 * for diagnostics. A Mapping is one candidate stream: its source file path, stream index, media
 * type and language, the action PrepareFile takes, and the raw analyzer data used for ranking.
 * Only the type-specific info matching its media type is filled. SubtitleTargetDuration is set
 * only on chosen subtitles when a video was chosen.
 */
using System;
using Alsavex.Core.MediaProcessing;
using Alsavex.Messages;
using Alsavex.Messages.Core;

namespace Alsavex.AcquisitionWorkerRole
{
    internal class MappingResult
    {
        public Mapping VideoMapping { get; set; }
        public System.Collections.Generic.List<Mapping> AudioMappings { get; set; }
        public System.Collections.Generic.List<Mapping> SubtitleMappings { get; set; }
        public PreMapping PreMappings { get; set; }
    }

    internal class Mapping
    {
        public Mapping(string filePath, MediaType mediaType, int streamIndex)
        {
            FilePath = filePath;
            MediaType = mediaType;
            StreamIndex = streamIndex;
        }

        public string FilePath { get; set; }
        public MediaType MediaType { get; set; }
        public int StreamIndex { get; set; }

        public string Language { get; set; }
        public MappingAction Action { get; set; }
        public bool SelectedViaRegex { get; set; }
        public string CodecName { get; set; }

        public VideoStreamInfo VideoStreamInfo { get; set; }
        public AudioStreamInfo AudioStreamInfo { get; set; }
        public MediaStream RawInfo { get; set; }
        public TimeSpan SubtitleTargetDuration { get; set; }
    }
}
