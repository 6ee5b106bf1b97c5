using System;

namespace Alsavex.Messages.Core
{
    public class VideoStreamInfo : IStreamInfo
    {
        /// <summary>
        /// Framerate as a double, since rates are often fractional.
        /// </summary>
        public double Framerate { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double SampleAspectRatio { get; set; }
        public bool IsInterlaced { get; set; }
        // FFMpeg stream index of the video stream within the file,
        // since it might be possible that there are images muxed into the
        // video file.
        public int StreamIndex { get; set; }
        /// <summary>
        /// Together with StreamIndex, identifies the video stream within a multi-stream file.
        /// </summary>
        public TimeSpan Duration { get; set; }
    }
}
