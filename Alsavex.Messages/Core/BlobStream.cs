/*
 * Pairs a blob location with stream info of one typed kind.
 */
namespace Alsavex.Messages.Core
{
    public class BlobStream<T> where T : IStreamInfo
    {
        public BlobFileLocation Blob { get; set; }
        public T StreamInfo { get; set; }
    }
}
