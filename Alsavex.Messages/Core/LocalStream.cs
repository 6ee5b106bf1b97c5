/*
 * Pairs a local file with typed stream info, as BlobStream does for blobs.
 */
using System.IO;

namespace Alsavex.Messages.Core
{
    public class LocalStream<T> where T : IStreamInfo
    {
        public FileInfo File { get; set; }
        public T StreamInfo { get; set; }
    }
}
