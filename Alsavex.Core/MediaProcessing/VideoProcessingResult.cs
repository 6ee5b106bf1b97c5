/*
 * Adds a duration to the shared success, output path and log fields.
 */
using System;

namespace Alsavex.Core.MediaProcessing
{
    public class VideoProcessingResult : ProcessingResult
    {
        public TimeSpan Duration { get; set; }
    }
}
