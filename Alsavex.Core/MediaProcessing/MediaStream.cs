/*
 * Carries the properties of one media stream as settable values: video fields such as size, aspect
 * ratios, frame rate and interlacing sit alongside audio channel count and sampling rate, plus
 * codec, bit rate, duration and language.
 */
using System;

namespace Alsavex.Core.MediaProcessing
{
    using Messages;

    public class MediaStream
    {
        public MediaType MediaType { get; set; }

        public int Index { get; set; }

        public string CodecName { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public double SampleAspectRatio { get; set; }

        public double DisplayAspectRatio { get; set; }

        public double FrameRate { get; set; }

        public long BitRate { get; set; }

        public TimeSpan Duration { get; set; }

        public string Language { get; set; }

        public int AudioChannelCount { get; set; }

        public int AudioSamplingRateHz { get; set; }

        public bool IsVideoInterlaced { get; set; }
    }
}
