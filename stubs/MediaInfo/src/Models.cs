// Stand-in for MediaInfoDotNet.Models: the stream classes Alsavex reads, over MediaInfoLib.MediaInfo.
using System;
using System.Globalization;
using MediaInfoLib;

namespace MediaInfoDotNet.Models
{
    public abstract class Media : IDisposable
    {
        private readonly MediaInfo _mediaInfo;
        private readonly StreamKind _kind;
        private readonly int _id;

        protected Media(MediaInfo mediaInfo, StreamKind kind, int id)
        {
            _mediaInfo = mediaInfo;
            _kind = kind;
            _id = id;
        }

        /// <summary>The raw value of a MediaInfo field, "" when it is absent.</summary>
        public string miGetString(string parameter)
        {
            return _mediaInfo.Get(_kind, _id, parameter) ?? string.Empty;
        }

        protected int miGetInt(string parameter)
        {
            // Values such as "6023.000000" are truncated to whole numbers.
            return (int)miGetDouble(parameter);
        }

        protected double miGetDouble(string parameter)
        {
            double value;
            return double.TryParse(miGetString(parameter), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        public void Dispose()
        {
        }
    }

    public class GeneralStream : Media
    {
        public GeneralStream(MediaInfo mediaInfo, int id) : base(mediaInfo, StreamKind.General, id) { }

        /// <summary>Milliseconds.</summary>
        public int Duration => miGetInt("Duration");
        public int VideoCount => miGetInt("VideoCount");
        public int AudioCount => miGetInt("AudioCount");
        public int TextCount => miGetInt("TextCount");
        public int ImageCount => miGetInt("ImageCount");
        public int OtherCount => miGetInt("OtherCount");
        public int MenuCount => miGetInt("MenuCount");
    }

    public class VideoStream : Media
    {
        public VideoStream(MediaInfo mediaInfo, int id) : base(mediaInfo, StreamKind.Video, id) { }

        public double DisplayAspectRatio => miGetDouble("DisplayAspectRatio");
        public int Width => miGetInt("Width");
        public int Height => miGetInt("Height");
        public double FrameRate => miGetDouble("FrameRate");
        public string Language => miGetString("Language");
        /// <summary>Milliseconds.</summary>
        public int Duration => miGetInt("Duration");
        public string Format => miGetString("Format");
    }

    public class AudioStream : Media
    {
        public AudioStream(MediaInfo mediaInfo, int id) : base(mediaInfo, StreamKind.Audio, id) { }

        public string Language => miGetString("Language");
        /// <summary>Milliseconds.</summary>
        public int Duration => miGetInt("Duration");
        public string Format => miGetString("Format");
        public string Channels => miGetString("Channel(s)");
        public int SampleRate => miGetInt("SamplingRate");
    }

    public class TextStream : Media
    {
        public TextStream(MediaInfo mediaInfo, int id) : base(mediaInfo, StreamKind.Text, id) { }

        public string Language => miGetString("Language");
        public string Format => miGetString("Format");
        /// <summary>Milliseconds.</summary>
        public int Duration => miGetInt("Duration");
    }

    public class ImageStream : Media
    {
        public ImageStream(MediaInfo mediaInfo, int id) : base(mediaInfo, StreamKind.Image, id) { }
    }

    public class OtherStream : Media
    {
        public OtherStream(MediaInfo mediaInfo, int id) : base(mediaInfo, StreamKind.Other, id) { }
    }

    public class MenuStream : Media
    {
        public MenuStream(MediaInfo mediaInfo, int id) : base(mediaInfo, StreamKind.Menu, id) { }
    }
}
