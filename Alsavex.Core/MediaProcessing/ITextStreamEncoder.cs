/*
 * Encodes a text stream file into a target file, given a temporary directory, the language, the
 * codec name and the video length.
 */
using System;
using System.IO;
using Alsavex.Core.Processing;

namespace Alsavex.Core.MediaProcessing
{
    public interface ITextStreamEncoder
    {
        ProcessingResult Encode(FileInfo sourceFile, FileInfo targetFile, DirectoryInfo tempDirectory, string language, string codecName, TimeSpan videoLength, ProcessingToken token);
    }
}
