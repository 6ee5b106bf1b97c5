/*
 * Maps a file name to a content type by its extension, using a fixed table and a fallback supplied
 * by the caller.
 */
using System.Collections.Generic;
using System.IO;

namespace Alsavex.Infrastructure.Filesystem
{
    /// <summary>
    /// Content types for the files the service stores; any other extension gets the default.
    /// </summary>
    public static class FileExtensionToMimeMapper
    {
        /// <summary>
        /// Keys are lowercase and include the leading dot, as Path.GetExtension returns them; Map
        /// lowercases its input so that it matches them.
        /// </summary>
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>
        {
            { ".mpd", "application/dash+xml" },
            { ".m4s", "video/iso.segment" },
            { ".mp4", "video/mp4" },
            { ".m4v", "video/mp4" },
            { ".m4a", "audio/mp4" },
            { ".aac", "audio/aac" },
            { ".wav", "audio/wav" },
            { ".vtt", "text/vtt" },
            { ".srt", "application/x-subrip" },
            { ".ttml", "application/ttml+xml" },
            { ".xml", "application/xml" },
            { ".json", "application/json" },
            { ".txt", "text/plain" },
            { ".log", "text/plain" },
            { ".jpg", "image/jpeg" },
            { ".png", "image/png" }
        };

        public static string Map(string fileName, string defaultMimeType)
        {
            // A null name is treated as empty, so the extension is empty and the default is
            // returned. "Clip.MP4" yields ".mp4" and so "video/mp4".
            var extension = Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant();
            return MimeTypes.TryGetValue(extension, out var mimeType) ? mimeType : defaultMimeType;
        }
    }
}
