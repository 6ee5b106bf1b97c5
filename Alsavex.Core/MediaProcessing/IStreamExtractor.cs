/*
 * Copies a single stream, chosen by its index, out of a source file into its own target file.
 * Audio extraction also takes a channel count and a sampling rate.
 */
using System.IO;
using Alsavex.Core.Processing;

namespace Alsavex.Core.MediaProcessing
{
    public interface IStreamExtractor
    {
        ProcessingResult ExtractVideoStream(FileInfo sourceFile, FileInfo targetFile, int streamIndex, ProcessingToken token);
        ProcessingResult ExtractAudioStream(FileInfo sourceFile, FileInfo targetFile, int streamIndex, int channels, int samplingRate, ProcessingToken token);
        ProcessingResult ExtractSubtitleStream(FileInfo sourceFile, FileInfo targetFile, int streamIndex, ProcessingToken token);
    }
}
