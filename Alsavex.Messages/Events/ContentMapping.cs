using System;

namespace Alsavex.Messages.Events
{
    /// <summary>
    /// Represents a mapped content file: found stream to language mapping
    /// </summary>
    public class ContentMapping
    {
        /// <summary>
        /// The (path resolved) filename, where the given stream is found
        /// eg: "sample_image.tga" for embedded images
        ///     "stream_210855488.m4a" for the first audio files when a regular expression was used to identify files
        ///     "stream_500.img" for the first subtitle image file when a regular expression was used to identify files
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// The index of a media stream found in the fileName
        /// </summary>
        public int StreamIndex { get; set; }
        /// <summary>
        /// The language of an audio or subtitle stream.
        /// For empty streams, it will be "Undefined" which may or may not be replaced with a proper
        /// default language.
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// Tells wether or not this file/stream combination was selected via a regex on the audio/subtitle filename.
        /// </summary>
        public bool SelectedViaRegex { get; set; }
        /// <summary>
        /// Tells whether this entry is a video, audio or subtitle stream.
        /// </summary>
        public MediaType MediaType { get; set; }
        /// <summary>
        /// Value used internally by the package
        /// </summary>
        [InternalMessageProperty]
        public string Action { get; set; }
    }

    /// <summary>
    /// File result of media mappings to streams
    /// </summary>
    public class FileMapping
    {
        /// <summary>
        /// The (path resolved) filename, where the given stream is found
        /// eg: "sample_image.tga" for embedded images
        ///     "stream_210855488.m4a" for the first audio files when a regular expression was used to identify files
        ///     "stream_500.img" for the first subtitle image file when a regular expression was used to identify files
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// The filesize in bytes of the file
        /// </summary>
        public long FileSizeInBytes { get; set; }
        /// <summary>
        /// Tells wether or not the video stream was consumed (used) from this file
        /// </summary>
        public bool UsedVideoStream { get; set; }
        /// <summary>
        /// Amount of audio streams taken from this file
        /// </summary>
        public int UsedAudioStreams { get; set; }
        /// <summary>
        /// Amount of subtitle streams taken from this file
        /// </summary>
        public int UsedSubtitleStreams { get; set; }
    }
}
