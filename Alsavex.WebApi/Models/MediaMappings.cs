/*
 * Maps media files to languages through file name expressions, for audio and subtitle streams.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Alsavex.WebApi.Models
{
    public class FileToLanguageMapping
    {
        /// <summary>
        /// Both members are Required, which also rejects empty strings. Language must have 2 to 20
        /// characters and the expression 1 to 200.
        /// </summary>
        [StringLength(20, MinimumLength = 2)]
        [Required]
        public string Language { get; set; }

        [StringLength(200, MinimumLength = 1)]
        [Required]
        public string FileNameExpression { get; set; }
    }

    public class MediaMappings
    {
        /// <summary>
        /// The three expressions are each capped at 200 characters but may be null.
        /// </summary>
        [StringLength(200)]
        public string VideoStreamExpression { get; set; }
        [StringLength(200)]
        public string AudioFileLanguageExpression { get; set; }
        [StringLength(200)]
        public string SubtitleFileLanguageExpression { get; set; }

        public List<FileToLanguageMapping> AudioStreams { get; set; }

        public List<FileToLanguageMapping> SubtitleStreams { get; set; }
    }
}
