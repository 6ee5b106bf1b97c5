/*
 * Contract for blob storage. Upload reads from a stream and download writes to a local file; both
 * are asynchronous and take a processing token. Copy, listing and delete are synchronous.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Alsavex.Messages.Core;
using Alsavex.Core.Processing;

namespace Alsavex.Core.FileStorage
{
    public interface IBlobStorageClient
    {
        Task<BlobFileLocation> UploadFile(BlobFileLocation target, Stream sourceStream, ProcessingToken token);
        Task DownloadFile(BlobFileLocation source, String targetLocalFile, ProcessingToken token);
        /// <summary>
        /// Synchronous, unlike upload and download, and returns a BlobFileLocation for the copy.
        /// </summary>
        BlobFileLocation CopyFile(BlobFileLocation sourceFileLocation, BlobFileLocation targetFileLocation);

        System.Collections.Generic.IEnumerable<BlobFileLocation> GetFiles(BlobLocation blobLocation);

        void Delete(BlobFileLocation blobLocation);
    }


}
