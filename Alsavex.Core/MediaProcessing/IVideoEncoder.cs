/*
 * Encodes a video stream into one representation, using a given format and optimization target.
 * Also extracts screenshots at given intervals, with a quality setting and a file-name pattern.
 */
using System.Collections.Generic;
using System.IO;
using Alsavex.Core.Processing;
using Alsavex.Messages.Core;

namespace Alsavex.Core.MediaProcessing
{
    /// <summary>
    /// Crop rectangle: size as Width and Height, position as XOffset and YOffset. It is a struct,
    /// so assigning it copies all four fields.
    /// </summary>
    public struct CropResult
    {
        public int Width;
        public int Height;
        public int XOffset;
        public int YOffset;
    }

    public interface IVideoEncoder
    {
        VideoProcessingResult EncodeVideo(FileInfo sourceVideoFile, FileInfo outputVideoFile, VideoStreamInfo sourceInfo, VideoRepresentation representation, VideoFormat format, OptimizeFor optimizeFor, ProcessingToken token);
        ScreenshotsProcessingResult ExtractScreenshots(FileInfo sourceVideoFile, VideoStreamInfo sourceInfo, List<int> intervals, int quality, string pattern, string outputPath, ProcessingToken token);
    }
}
