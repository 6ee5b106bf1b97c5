namespace Alsavex.Messages.Core
{
    /// <summary>
    /// Really basic even if subtitles / captions are specified.
    /// </summary>
    public class SubtitleStreamInfo : IStreamInfo
    {
        /// <summary>
        /// The only detail carried for a subtitle stream.
        /// </summary>
        public string Language { get; set; }
    }
}
