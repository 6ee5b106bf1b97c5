using System.Collections.Generic;

namespace Alsavex.Core.MediaProcessing
{
    public class ProcessingResult
    {
        public bool Success { get; set; }

        /// <summary>
        /// For Video: the main output video file
        /// For screenshots: the ffmpeg instruction file
        /// </summary>
        public string OutputFilePath { get; set; }

        public string LogOutput { get; set; }
    }

    /// <summary>
    /// Result of a screenshot run; Files maps each file name to a flag per file.
    /// </summary>
    public class ScreenshotsProcessingResult : ProcessingResult
    {
        public Dictionary<string, bool> Files { get; set; }
    }
}
