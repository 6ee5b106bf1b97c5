using System;
using System.IO;
using Alsavex.Core.Processing;

namespace Alsavex.Core.MediaProcessing
{
    /// <summary>
    /// referenceDuraion is passed so the encoded audio can be matched to the video length.
    /// </summary>
    public interface IAudioEncoder
    {
        ProcessingResult EncodeAudio(FileInfo audioStreamFile, FileInfo outputAudioFile, TimeSpan referenceDuraion, int channels, string language, ProcessingToken token);
    }
}
