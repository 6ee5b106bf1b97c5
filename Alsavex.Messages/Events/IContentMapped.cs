using System.Collections.Generic;

namespace Alsavex.Messages.Events
{
    /// <summary>
    /// Provides the consumer information about the found
    /// content and streams based on the given pre processing settings.
    /// </summary>
    public interface IContentMapped : IEvent
    {
        /// <summary>
        /// Optional, only if the customer had explicit expression to match against,
        /// eg in cloudformation.
        /// If the customer did not specify a video stream and the source
        /// files only provide one video stream which could have been picked, the value
        /// is not present.
        /// </summary>
        ContentMapping VideoStreamMapping { get; set; }
        /// <summary>
        /// Audio stream mapping
        /// </summary>
        List<ContentMapping> AudioStreamMappings { get; set; }
        /// <summary>
        /// Optional mapping for subtitle streams.
        /// If the customer has not specified a subtitle mapping, then
        /// optionally to subtitle streams are present. If one or more mappings
        /// are given, the customer will always see a mapping result.
        /// </summary>
        List<ContentMapping> SubtitleStreamMappings { get; set; }
        /// <summary>
        /// List of all streams which have been mapped on all the files acquired from the customer.
        /// </summary>
        List<ContentMapping> AllFoundStreams { get; set; }
        /// <summary>
        /// List of mapping results for each acquired files
        /// 
        /// This will help any consumer to optimize the processing and the hosting requirements, so the processing can be prevented
        /// that an on-premise foreign platform system will send too large files to our encoding platform.
        /// </summary>
        List<FileMapping> FileMappingResults { get; set; }
    }
}
