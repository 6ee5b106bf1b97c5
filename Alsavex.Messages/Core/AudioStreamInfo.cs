/*
 * Holds the sampling rate, channel count, language and duration of one audio stream, as an
 * IStreamInfo.
 */
using System;

namespace Alsavex.Messages.Core
{
    public class AudioStreamInfo : IStreamInfo
    {
        public int SamplingRate { get; set; }
        public int ChannelCount { get; set; }
        public string Language { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
