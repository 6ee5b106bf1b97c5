using System.ComponentModel.DataAnnotations;

namespace Alsavex.Messages.Core
{
    public class MediaMapping
    {
        /// <summary>
        /// Parameterless constructor, usable by serializers.
        /// </summary>
        public MediaMapping()
        {
        }

        /// <summary>
        /// Sets both required fields in one step.
        /// </summary>
        public MediaMapping(string language, string fileNameExpression)
        {
            Language = language;
            FileNameExpression = fileNameExpression;
        }

        /// <summary>
        /// Audio / Subtitle language ISO code
        /// </summary>
        [Required]
        public string Language { get; set; }
        /// <summary>
        /// The filename (expression) the audio or subtitle file(s) should match.
        /// For audio this is required, in case of subtitles it's optional as in: " is not possible). E.g. when using "exampleLanguageAudioFiles_(*.m4a"
        /// it will identify files with names exampleLanguageAudioFiles_1.m4a, exampleLanguageAudioFiles_2.m4a and further files
        /// up to any numbers of files on a given bucket e.g
        /// s3://MyBucket/folder_A and additional beneath levels recursively.
        /// File patterns are similar to glob
        /// </summary>
        [Required]
        public string FileNameExpression { get; set; }
    }
}
