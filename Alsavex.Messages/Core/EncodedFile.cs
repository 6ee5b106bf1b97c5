/*
 * Links one encoded output blob to its language, for audio or subtitle files.
 */
namespace Alsavex.Messages.Core
{
    public class EncodedFile
    {
        public BlobFileLocation BlobFile { get; set; }
        public string Language { get; set; }
    }
}
