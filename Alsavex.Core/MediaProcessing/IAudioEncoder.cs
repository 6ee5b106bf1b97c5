using System;
using System.IO;
using Alsavex.Core.Processing;

namespace Alsavex.Core.MediaProcessing
{
    /// <summary>
    /// referenceDuration is passed so the encoded audio can be matched to the video length.
    /// </summary>
    public interface IAudioEncoder
    {
        ProcessingResult EncodeAudio(FileInfo audioStreamFile, FileInfo outputAudioFile, TimeSpan referenceDuration, int channels, string language, ProcessingToken token);
    }
}
