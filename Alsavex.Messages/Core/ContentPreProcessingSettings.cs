using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Validation;

namespace Alsavex.Messages.Core
{
    /// <summary>
    /// Rules for choosing video, audio and subtitle files from the acquired content.
    /// </summary>
    public class ContentPreProcessingSettings
    {
        /// <summary>
        /// The filename (expression) the video file(s) should match.
        /// When not provided there must be exactly one video file available.
        /// If this name (expression) matches multiple files, the job should fail.
        /// </summary>
        public string VideoStreamExpression { get; set; }

        /// <summary>
        /// The filename (expression) the audio file(s) should match.
        /// When not provided there, the job should fail and report which file failed
        /// exactly in the message.
        /// Refer to the <see cref="VideoStreamExpression"/> on how this
        /// expression is evaluated.
        /// </summary>
        public string AudioFileLanguageExpression { get; set; }
        /// <summary>
        /// The filename (expression) the subtitle file(s) should match.
        /// When not provided there, the job should fail and report which file failed
        /// exactly in the message.
        /// Refer to the <see cref="VideoStreamExpression"/> on how this
        /// expression is evaluated.
        /// </summary>
        public string SubtitleFileLanguageExpression { get; set; }
        /// <summary>
        /// A mixed list of mappings to find audio streams.
        /// Do not provide both language-file-mapping and audiostream mapping.
        /// EITHER "AudioFileLanguageExpression" and "VideoStreamExpression" OR "AudioStreams" 
        /// All mappings are optional
        /// </summary>
        public List<MediaMapping> AudioStreams { get; set; }
        /// <summary>
        /// A mixed list of mappings to find subtitle streams.
        /// Do not provide both language-file-mapping and subtitlestream mapping.
        /// EITHER "AudioFileLanguageExpression" and "VideoStreamExpression" OR "SubtitleStreams" 
        /// All mappings are optional
        /// </summary>
        public List<MediaMapping> SubtitleStreams { get; set; }
    }
}
