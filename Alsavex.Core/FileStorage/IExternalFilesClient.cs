/*
 * Contract for a disposable client to a remote file store. It creates directories, uploads, writes
 * and appends to files, deletes directory contents, lists root directories, checks connectivity,
 * and downloads everything into a local directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alsavex.Core.Logging;
using Alsavex.Core.Processing;

namespace Alsavex.Core.FileStorage
{
    public interface IExternalFilesClient : IDisposable
    {
        void CreateDirectory(String remoteDirectoryPath);
        void UploadFile(FileInfo localFile, String relativePath, String fileName, ProcessingToken token);
        void WriteFile(String relativeFilePath, String fileContent, ProcessingToken token);
        void AppendToFile(String relativeFilePath, String fileContent, ProcessingToken token);
        void DeleteFilesInDirectory(String remoteRelativePath, string[] excludedFileEndings);

        IEnumerable<ExternalFolderInfo> ListRootDirectories();

        void ValidateConnectivityAndDownloadability(Boolean validateTargetDirectory);
        /// <summary>
        /// Reports progress through an Action taking a UInt16 and a string, and returns a list of
        /// local FileInfo objects. The measurement logger and transaction ID are optional and
        /// default to null.
        /// </summary>
        List<FileInfo> DownloadEverything(DirectoryInfo targetDirectory, ILocalStorageClient localStorageClient, Action<UInt16, String> progress, ProcessingToken token, IMeasurementLogger measurementLogger = null, String transactionId = null); 
    }
}
