/*
 * Packages separate video, audio and subtitle stream files into a DASH output directory, given a
 * temporary directory and a processing token.
 */
using System.Collections.Generic;
using System.IO;
using Alsavex.Core.Processing;

namespace Alsavex.Core.MediaProcessing
{
    public interface IPackager
    {        
        ProcessingResult PackageDashVideo(IList<FileInfo> videoStreamFiles, IList<FileInfo> audioStreamFiles, IList<FileInfo> subtitleStreamFiles, DirectoryInfo outputDirectory, DirectoryInfo tempDirectory, ProcessingToken token);
    }
}
