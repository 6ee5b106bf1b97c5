/*
 * Runs ffprobe on a file to get its format and stream data as JSON, retrying through
 * Retry.Execute, and binds only each stream's index and codec_type into FfprobeResult. When the
 * run does not succeed, callers get a result with an empty stream list, so they can still filter
 * streams by type.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Alsavex.Core.Processing;
using Alsavex.MediaProcessing.Execution;
using Alsavex.MediaProcessing.Encoders;

namespace Alsavex.MediaProcessing.Metadata
{
    internal class FfprobeAnalyzer
    {
        internal static FfprobeResult Parse(FileInfo file, ProcessingToken token)
        {
            string cmdParams = string.Format(
                "-analyzeduration 2147483647 -probesize 2147483647 -v quiet -print_format json -show_format -show_streams -hide_banner \"{0}\"",
                file.FullName);

            LogOutput result = Retry.Execute(
                () => Program.Execute(EncoderLocations.FfprobeExePath, cmdParams, Constants.MediaContainerAnalysisTimeout, token), 
                null, 3, 250);

            return !result.IsSuccess 
                    ? new FfprobeResult { streams = new List<Stream>() } 
                    : JsonConvert.DeserializeObject<FfprobeResult>(result.StandardOutput);
        }
    }

    /// <summary>
    /// Only these two JSON keys are bound; the property names match ffprobe's keys as written.
    /// </summary>
    public class Stream
    {
        public int index { get; set; }
        public string codec_type { get; set; }
    }

    public class FfprobeResult
    {
        public List<Stream> streams { get; set; }
    }
}
