/*
 * Supplies the video representations for a format, optionally narrowed by a source stream's
 * properties and a target aspect ratio.
 */
using System.Collections.Generic;
using Alsavex.Messages.Core;

namespace Alsavex.Core.MediaProcessing
{
    public interface IVideoRepresentations
    {
        IEnumerable<VideoRepresentation> Get(VideoFormat format);
        IEnumerable<VideoRepresentation> Get(VideoFormat format, VideoStreamInfo streamInfo, double? targetAspectRatio = null);
        /// <summary>
        /// Narrows a caller-supplied set of representations using the stream info and the optional
        /// aspect ratio, rather than starting from a format's full set.
        /// </summary>
        IEnumerable<VideoRepresentation> Filter(IEnumerable<VideoRepresentation> desiredRepresentations, VideoStreamInfo streamInfo, double? targetAspectRatio = null);
        IEnumerable<VideoRepresentation> GetRepresentations(VideoStreamInfo streamInfo, double? desiredAspectRatio, List<VideoRepresentation> desiredVideoRepresentation = null);
    }
}
