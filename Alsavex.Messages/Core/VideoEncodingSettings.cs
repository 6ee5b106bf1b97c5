/*
 * Holds the codec and optimization choice that VideoEncodingMessage carries for video encoding.
 */
namespace Alsavex.Messages.Core
{
    public class VideoEncodingSettings
    {
        public VideoFormat Format { get; set; }
        public OptimizeFor OptimizeFor { get; set; }
    }
}
