/*
 * Inspects a media file and returns the list of streams found in it.
 */
using System.Collections.Generic;
using System.IO;
using Alsavex.Core.Processing;

namespace Alsavex.Core.MediaProcessing
{
    public interface IMediaInfoAnalyzer
    {
        List<MediaStream> Analyze(FileInfo file, ProcessingToken token);
    }
}
