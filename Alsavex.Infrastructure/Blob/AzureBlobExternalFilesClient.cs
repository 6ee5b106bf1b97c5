/*
 * Exposes a blob storage location as a generic external file source and target. Every call goes
 * through one AzureBlobStorageClient, which is created lazily with decryption chosen from the
 * settings. Downloads start from the path of the source URI and fetch either the single file there
 * or the direct files of that folder into a local directory through the local storage client.
 * Writes and appends build a local temporary file, upload it and then delete it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Alsavex.Core.Encryption;
using Alsavex.Core.Extensions;
using Alsavex.Core.FileStorage;
using Alsavex.Core.Logging;
using Alsavex.Core.Processing;
using Alsavex.Core.Validation;
using Alsavex.Messages.Core;

namespace Alsavex.Infrastructure.Blob
{
    public sealed class AzureBlobExternalFilesClient : IExternalFilesClient, IDisposable
    {
        private readonly string _credentialsName;
        private readonly string _credentialsSecret;
        private readonly CryptoSettings _decryptionSettings;
        private readonly Uri _source;
        private AzureBlobStorageClient _client;

        /// <summary>
        /// Built on first access; after Dispose clears _client, the next access builds a new one.
        /// </summary>
        private AzureBlobStorageClient StorageClient =>
            _client ?? (_client = new AzureBlobStorageClient(_credentialsName, _credentialsSecret, GetCryptoServiceFactory()));

        public AzureBlobExternalFilesClient(Uri source, string credentialsName, string credentialsSecret, CryptoSettings decryptionSettings)
        {
            _source = source;
            _credentialsName = credentialsName;
            _credentialsSecret = credentialsSecret;
            _decryptionSettings = decryptionSettings;
        }

        private IEnumerable<string> GetFilesInFolder(string remoteRelativeFolder)
        {
            var blobRelativeFolderPath = new BlobLocation(remoteRelativeFolder);
            // The listing is flat, so only the folder's direct files are taken, as on FTP.
            return StorageClient.GetFiles(blobRelativeFolderPath)
                .Where(location => location.FolderName == blobRelativeFolderPath.FolderName)
                .Select(location => location.FileName);
        }

        /// <summary>
        /// Does nothing. DirectoryExists counts a folder as present only when files are listed
        /// under it, so an empty folder would not show up anyway.
        /// </summary>
        public void CreateDirectory(string remoteDirectoryPath)
        {
        }

        public void UploadFile(FileInfo localFile, string relativePath, string fileName, ProcessingToken token)
        {
            using (var fs = localFile.OpenRead())
            {
                var folder = new BlobLocation(relativePath);
                var blobLocation = new BlobFileLocation(folder, fileName);
                // Await blocks until the upload ends, so the stream is still open while it is
                // read.
                StorageClient.UploadFile(blobLocation, fs, token).Await();
            }
        }

        public void WriteFile(string relativeFilePath, string fileContent, ProcessingToken token)
        {
            Validator.Argument.ValidateIsNotNull(relativeFilePath, nameof(relativeFilePath));

            // GetTempFileName creates an empty file, and the finally block removes it even when
            // the upload throws.
            var localTempFile = Path.GetTempFileName();
            try
            {
                File.WriteAllText(localTempFile, fileContent, Encoding.UTF8);
                var folder = GetFolderPath(relativeFilePath);
                var file = GetFileName(relativeFilePath);
                UploadFile(new FileInfo(localTempFile), folder, file, token);
            }
            finally
            {
                File.Delete(localTempFile);
            }
        }

        public void AppendToFile(string relativeFilePath, string fileContent, ProcessingToken token)
        {
            Validator.Argument.ValidateIsNotNull(relativeFilePath, nameof(relativeFilePath));

            var localTempFile = Path.GetTempFileName();
            try
            {
                var folderPath = GetFolderPath(relativeFilePath);
                var fileName = GetFileName(relativeFilePath);
                var blobFolder = new BlobLocation(folderPath);
                var blobFile = new BlobFileLocation(blobFolder, fileName);

                // Appending downloads the current blob into the temp file, adds the text locally
                // and uploads the whole file over it. A missing blob starts from the new text
                // alone.
                if (StorageClient.FileExists(blobFile))
                {
                    StorageClient.DownloadFile(blobFile, localTempFile, token).Await();
                    // Without an encoding argument, AppendAllText writes UTF-8, matching the
                    // new-file branch.
                    File.AppendAllText(localTempFile, fileContent);
                }
                else
                {
                    File.WriteAllText(localTempFile, fileContent, Encoding.UTF8);
                }

                UploadFile(new FileInfo(localTempFile), folderPath, fileName, token);
            }
            finally
            {
                File.Delete(localTempFile);
            }
        }

        public void DeleteFilesInDirectory(string remoteRelativePath, string[] excludedFileEndings)
        {
            var remoteBlobFolder = new BlobLocation(remoteRelativePath);
            // Endings are compared case-insensitively, so ".LOG" keeps "run.log". Every location
            // GetFiles returns is deleted, without the direct-folder filter that GetFilesInFolder
            // applies.
            foreach (var blob in StorageClient.GetFiles(remoteBlobFolder)
                .Where(blobFileLocation => !excludedFileEndings.Any(extension => blobFileLocation.FileName.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase))))
            {
                StorageClient.Delete(blob);
            }
        }

        public IEnumerable<ExternalFolderInfo> ListRootDirectories()
        {
            return StorageClient.GetContainers();
        }

        public void ValidateConnectivityAndDownloadability(bool validateTargetDirectory = true)
        {
            // ToList forces the listing to run, so connection or credential errors surface here
            // even when the target is not checked.
            StorageClient.GetContainers().ToList();
            if (!validateTargetDirectory)
                return;

            // The file check uses the unescaped path with its leading slash kept, while the folder
            // check uses the trimmed path.
            var containerPath = Uri.UnescapeDataString(_source.AbsolutePath);
            var relativePath = ExtractRelativePath();
            // Throws only when the path is neither a file nor a folder with files.
            if (!FileExists(containerPath) && !DirectoryExists(relativePath))
                throw new IOException("Cannot find such file or directory!");
        }

        private string ExtractRelativePath()
        {
            // Trim strips slashes at both ends, so "/box/dir%20a/" becomes "box/dir a".
            return Uri.UnescapeDataString(_source.AbsolutePath.Trim('/'));
        }

        public List<FileInfo> DownloadEverything(DirectoryInfo targetDirectory, ILocalStorageClient localStorageClient, Action<ushort, string> progress, ProcessingToken token, IMeasurementLogger measurementLogger = null, string transactionId = null)
        {
            var relativePath = ExtractRelativePath();
            var result = new List<FileInfo>();
            // A file at the path wins over a folder. A path that is neither yields an empty list,
            // not an error.
            if (FileExists(relativePath))
            {
                result.Add(DownloadSingleFile(targetDirectory, localStorageClient, token, relativePath));
            }
            else if (DirectoryExists(relativePath))
            {
                foreach (var fileName in GetFilesInFolder(relativePath))
                {
                    // Rebuilds each full blob path with '/', since GetFilesInFolder returns bare
                    // file names.
                    result.Add(DownloadSingleFile(targetDirectory, localStorageClient, token, $"{relativePath}/{fileName}"));
                }
            }

            return result;
        }

        private FileInfo DownloadSingleFile(DirectoryInfo targetDirectory, ILocalStorageClient localStorageClient, ProcessingToken token, string path)
        {
            // Runs before every file so the target folder exists.
            localStorageClient.CreateDirectory(targetDirectory);
            var fileName = Path.GetFileName(path);

            var targetDestination = localStorageClient.GetNewFileInfo(targetDirectory, fileName);
            DownloadFile(path, targetDestination, token);
            return targetDestination;
        }

        public void Dispose()
        {
            _client = null;
        }

        private bool FileExists(string remoteFilePath)
        {
            try
            {
                // Any ArgumentException, from building the location or from the check, reads as
                // "no such file", letting callers fall through to the folder check.
                var fileLocation = new BlobFileLocation(remoteFilePath);
                return StorageClient.FileExists(fileLocation);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private bool DirectoryExists(string remoteRelativeFolderPath)
        {
            var folderLocation = new BlobLocation(remoteRelativeFolderPath);
            // A folder exists only if at least one file is listed under it.
            return StorageClient.GetFiles(folderLocation).Any();
        }

        private void DownloadFile(string remoteRelativeFilePath, FileInfo targetFile, ProcessingToken token)
        {
            var fileLocation = new BlobFileLocation(remoteRelativeFilePath);
            StorageClient.DownloadFile(fileLocation, targetFile.FullName, token).Await();
        }

        private static string GetFileName(string relativeFilePath)
        {
            // For "reports/daily/a.csv" the last separator is at index 13, giving "a.csv". With no
            // separator the index is -1, so the whole string is returned.
            return relativeFilePath.Substring(relativeFilePath.LastIndexOfAny(new[] {'/', '\\'}) + 1);
        }

        private static string GetFolderPath(string relativeFilePath)
        {
            // The same path gives "reports/daily". With no separator, Substring(0, -1) throws
            // ArgumentOutOfRangeException.
            return relativeFilePath.Substring(0, relativeFilePath.LastIndexOfAny(new[] {'/', '\\'}));
        }

        private AzureBlobEncryptionFactory GetCryptoServiceFactory()
        {
            // The "== true" test treats null settings like settings without a key and IV, giving
            // the None factory. This client never picks Internal.
            return _decryptionSettings?.HasKeyAndIv == true ? AzureBlobEncryptionFactory.External(_decryptionSettings.Key, _decryptionSettings.Iv) : AzureBlobEncryptionFactory.None();
        }
    }
}
