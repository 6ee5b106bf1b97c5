/*
 * Prepares a job's media for DASH delivery in two stages. DownloadAndProtectIfNeeded copies each
 * video, audio and subtitle blob into local folders keyed by tenant and job, and encrypts the
 * video and audio streams when the message asks for DRM. Package then hands the resulting
 * PackageSettings to the packager and, for DRM jobs, writes key data into the manifest and passes
 * each .m4s segment to the protector. Storage, encryption and packaging calls run through Retry.
 * Failures are logged against the message and rethrown. The returned PackagingResult names the
 * working folders so they can be removed afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Alsavex.Core.FileStorage;
using Alsavex.Core.Logging;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Processing;
using Alsavex.Core.Text;
using Alsavex.Core.Validation;
using Alsavex.Messages.Core;
using Alsavex.Messages.Queue;
using Alsavex.PackagingPublishingWorkerRole.Protection;

namespace Alsavex.PackagingPublishingWorkerRole
{
    /// <summary>
    /// Keeps no per-job state in fields; every folder is derived from the message's tenant and job
    /// IDs on each call.
    /// </summary>
    internal class PackagingProcessor
    {
        private readonly IBlobStorageClient _blobStorageClient;
        private readonly ILocalStorageClient _localStorageClient;
        private readonly IProtector _protector;
        private readonly IPackager _packager;
        private readonly ITransactionLogger _transactionLogger;
        private readonly IRetryLogger _retryLogger;

        internal PackagingProcessor(IBlobStorageClient blobStorageClient, ILocalStorageClient localStorageClient, IProtector protector, IPackager packager, ITransactionLogger transactionLogger, IRetryLogger retryLogger)
        {
            _blobStorageClient = blobStorageClient;
            _localStorageClient = localStorageClient;
            _protector = protector;
            _packager = packager;
            _transactionLogger = transactionLogger;
            _retryLogger = retryLogger;
        }

        /// <summary>
        /// Returns local files in the same order as the message lists them. The key ID falls back
        /// to a new Guid when the message has none, but that value only travels in PackageSettings:
        /// ProtectStream reads message.KeyId directly and rejects null.
        /// </summary>
        internal async Task<PackageSettings> DownloadAndProtectIfNeeded(PackagingPublishingMessage message, ProcessingToken token)
        {
            var keyId = message.KeyId ?? Guid.NewGuid();
            var downloadedDirectory = _localStorageClient.GetDirectoryInfo(message.TenantId, message.JobId, "package-downloaded");
            var protectedDirectory = _localStorageClient.GetDirectoryInfo(message.TenantId, message.JobId, "package-protected");
            // Scratch folder handed to the encryptor next to the protected output.
            var tempProtectedDirectory = _localStorageClient.GetDirectoryInfo(message.TenantId, message.JobId, "package-protected", "temp");

            try
            {
                _transactionLogger.Info(message, $"Starting downloading and protecting of {message.VideoFiles.Count} video stream(s), {message.AudioFiles.Count} audio stream(s) and {message.SubtitleFiles?.Count ?? 0} subtitle stream(s).");
                var videoFiles = new List<FileInfo>();
                foreach (var videoFile in message.VideoFiles)
                {
                    var sourceFile = await DownloadFile(videoFile, downloadedDirectory, _localStorageClient, _blobStorageClient, token, _retryLogger);
                    // Protection is decided once per message, not per stream, so either all video
                    // and audio streams are encrypted or none are.
                    if (message.UseDrmProtection())
                    {
                        var protectedFile = ProtectStream(sourceFile, protectedDirectory, tempProtectedDirectory, message, token);
                        videoFiles.Add(protectedFile);
                    }
                    else
                    {
                        videoFiles.Add(sourceFile);
                    }

                    // Checked after each stream, so a cancellation is noticed at the latest
                    // between files.
                    token.ThrowIfCancellationRequested();
                }

                var audioFiles = new List<FileInfo>();
                foreach (var audioFile in message.AudioFiles)
                {
                    var sourceFile = await DownloadFile(audioFile.BlobFile, downloadedDirectory, _localStorageClient, _blobStorageClient, token, _retryLogger);
                    if (message.UseDrmProtection())
                    {
                        var protectedFile = ProtectStream(sourceFile, protectedDirectory, tempProtectedDirectory, message, token);
                        audioFiles.Add(protectedFile);
                    }
                    else
                    {
                        audioFiles.Add(sourceFile);
                    }

                    token.ThrowIfCancellationRequested();
                }

                var subtitleFiles = new List<FileInfo>();
                // Subtitles are optional; a null list becomes an empty list, and subtitle files
                // are downloaded but never encrypted.
                if (message.SubtitleFiles != null)
                {
                    foreach (var subtitleFile in message.SubtitleFiles)
                    {
                        var sourceFile = await DownloadFile(subtitleFile.BlobFile, downloadedDirectory, _localStorageClient, _blobStorageClient, token, _retryLogger);
                        subtitleFiles.Add(sourceFile);

                        token.ThrowIfCancellationRequested();
                    }
                }

                return new PackageSettings(videoFiles, audioFiles, subtitleFiles, keyId, protectedDirectory);
            }
            catch (Exception exception)
            {
                // The bare throw keeps the original stack trace; files already written stay in the
                // working folders.
                _transactionLogger.Error(message, $"Video downloading/protection exception '{exception.Message}'.", exception);
                throw;
            }
        }

        /// <summary>
        /// Expects settings produced by DownloadAndProtectIfNeeded for the same message, because
        /// the cleanup list and the DRM step reuse that job's folders and key ID.
        /// </summary>
        internal PackagingResult Package(PackagingPublishingMessage message, PackageSettings settings, ProcessingToken token)
        {
            var packagedDirectory = _localStorageClient.GetDirectoryInfo(message.TenantId, message.JobId, "package-packaged");
            var packTempDirectory = _localStorageClient.GetDirectoryInfo(message.TenantId, message.JobId, "package-packaged", "temp");
            // ManifestFileName is set only after packaging succeeds, and the result is returned
            // only on success.
            var packagingResult = new PackagingResult
            {
                PackageDirectory = packagedDirectory,
                KeyId = settings.KeyId,
                CleanupFolders = new List<DirectoryInfo> { packagedDirectory, packTempDirectory, settings.ProtectedDirectory,
                    _localStorageClient.GetDirectoryInfo(message.TenantId, message.JobId, "package-downloaded") }
            };

            try
            {
                _transactionLogger.Info(message, $"Starting packaging {settings.VideoFiles.Count} video stream(s), {settings.AudioFiles.Count} audio stream(s) and {settings.SubtitleFiles?.Count ?? 0} subtitle stream(s).");
                packagingResult.ManifestFileName = PackageStreams(settings.VideoFiles, settings.AudioFiles, settings.SubtitleFiles, packagedDirectory, packTempDirectory, settings.KeyId, message, token);
                return packagingResult;
            }
            catch (Exception exception)
            {
                _transactionLogger.Error(message, $"Video packaging exception '{exception.Message}'.", exception);
                throw;
            }
        }

        /// <summary>
        /// The local target takes the blob's file name inside downloadFolder; the whole download is
        /// retried as one unit and the same FileInfo is returned afterwards.
        /// </summary>
        private static async Task<FileInfo> DownloadFile(BlobFileLocation sourceFileLocation, DirectoryInfo downloadFolder,
            ILocalStorageClient localStorageClient, IBlobStorageClient blobStorageClient, ProcessingToken token, IRetryLogger retryLogger)
        {
            var downloadFile = localStorageClient.GetNewFileInfo(downloadFolder, sourceFileLocation.FileName);
            await Retry.ExecuteAsync(async () => { await blobStorageClient.DownloadFile(sourceFileLocation, downloadFile.FullName, token); }, null, logger: retryLogger.GetLogger());

            // Awaiting Task.FromResult just yields downloadFile.
            return await Task.FromResult(downloadFile);
        }

        private FileInfo ProtectStream(FileInfo sourceFile, DirectoryInfo protectionFolder, DirectoryInfo tempDirectory, PackagingPublishingMessage message, ProcessingToken token)
        {
            // Both checks run before any work, so missing key data surfaces as a validation error
            // rather than from inside the encryptor.
            Validator.Contract.ValidateIsNotNull(message.KeyId, "KeyId", "The Key ID must not be null to protect a video.");
            Validator.Contract.ValidateIsNotNull(message.Base64ContentKey, "Base64ContentKey", "The Content Key must not be null to protect a video.");

            // A malformed Base64 string makes Convert.FromBase64String throw FormatException
            // before any file is created.
            var contentKey = Convert.FromBase64String(message.Base64ContentKey);
            // A fresh encryption description file is created for every stream and deleted after a
            // successful encryption; if Encrypt fails, it is left in place.
            var encryptionXmlFile = Retry.Execute(() => _protector.CreateEncryptionFile(protectionFolder, message.KeyId.Value, contentKey, token), null, logger: _retryLogger.GetLogger());
            // The encrypted copy keeps the source file name but lives in the protection folder.
            var targetFile = _localStorageClient.GetNewFileInfo(protectionFolder, sourceFile.Name);
            var result = Retry.Execute(() => _protector.Encrypt(sourceFile, encryptionXmlFile, targetFile, tempDirectory, token), null, logger: _retryLogger.GetLogger());
            // Encrypt can also report failure through Success instead of throwing; that case is
            // turned into an EnvironmentException carrying the result.
            if (!result.Success)
            {
                throw new EnvironmentException($"Could not encrypt the file '{sourceFile}'.", result);
            }

            _transactionLogger.Info(message, $"Encryption output for file {sourceFile}: {result.LogOutput}");

            _localStorageClient.Delete(encryptionXmlFile);
            return targetFile;
        }

        /// <summary>
        /// Returns only the manifest's file name, not its full path.
        /// </summary>
        private string PackageStreams(IList<FileInfo> videoFiles, IList<FileInfo> audioFiles, IList<FileInfo> subtitleFiles, DirectoryInfo outputDirectory,
            DirectoryInfo tempDirectory, Guid keyId, PackagingPublishingMessage message, ProcessingToken token)
        {
            // The entire packaging run is retried as one unit if it throws.
            var packagerResult = Retry.Execute(() => _packager.PackageDashVideo(videoFiles, audioFiles, subtitleFiles, outputDirectory, tempDirectory, token),
                null, logger: _retryLogger.GetLogger());
            if (!packagerResult.Success)
            {
                // The message lists every input file, quoted and comma-separated, so a failed run
                // can be matched to its inputs.
                throw new EnvironmentException($"Could not package video with video files {videoFiles.ToSeparatedString(", ", "\"")}, audio files {audioFiles.ToSeparatedString(", ", "\"")} and subtitle files {subtitleFiles.ToSeparatedString(", ", "\"")}.", packagerResult);
            }

            _transactionLogger.Info(message, $"Finished pure packaging of {videoFiles.Count} video stream(s), {audioFiles.Count} audio stream(s) and {subtitleFiles?.Count ?? 0} subtitle stream(s).");

            // Signals liveness after the long packaging step and before the DRM post-processing.
            token.SendHeartbeat();

            var manifestFile = _localStorageClient.GetFileInfo(packagerResult.OutputFilePath);

            // DRM post-processing uses the key ID from settings: it first updates the manifest,
            // then processes the segments.
            if (message.UseDrmProtection())
            {
                var protectionResult = Retry.Execute(() => _protector.UpdateDrmMetadata(manifestFile, keyId, token), null, logger: _retryLogger.GetLogger());
                if (!protectionResult.Success)
                {
                    throw new EnvironmentException($"Could not update manifest file \"{manifestFile}\" with protection information.", protectionResult);
                }

                // Protector output is appended to the packager's log text.
                packagerResult.LogOutput += protectionResult.LogOutput;

                // apply DRM fix for Widevine for iOS
                foreach (var fileInfo in outputDirectory.EnumerateFiles("*.m4s"))
                {
                    // Each segment gets its own retry. EnumerateFiles with a pattern searches only
                    // the top level of outputDirectory, so segments in subfolders are not matched.
                    Retry.Execute(() => _protector.HackEncryptedSegmentsForWidevineIos(fileInfo.FullName), null, logger: _retryLogger.GetLogger());
                    packagerResult.LogOutput += $"Applied iOS DRM fix to file {fileInfo.Name}";
                }
                _transactionLogger.Info(message, $"Applied DRM fixes to the manifest and m4s files.");
            }

            // The manifest path comes from packagerResult.OutputFilePath.
            return manifestFile.Name;
        }
    }

    /// <summary>
    /// Describes a packaging run for the caller. KeyId is nullable here, although Package always
    /// sets it from the non-nullable settings value.
    /// </summary>
    internal class PackagingResult
    {
        internal DirectoryInfo PackageDirectory { get; set; }
        internal string ManifestFileName { get; set; }
        /// <summary>
        /// Lists the packaged, packaged temp, protected and downloaded folders for the job.
        /// </summary>
        internal List<DirectoryInfo> CleanupFolders { get; set; }
        public Guid? KeyId { get; set; }
    }

    /// <summary>
    /// Carries the output of the download stage into Package. The lists are read-only properties,
    /// but the list contents and ProtectedDirectory can still be changed.
    /// </summary>
    internal class PackageSettings
    {
        public PackageSettings(IList<FileInfo> videoFiles, IList<FileInfo> audioFiles, IList<FileInfo> subtitleFiles, Guid keyId, DirectoryInfo protectedDirectory)
        {
            VideoFiles = videoFiles;
            AudioFiles = audioFiles;
            SubtitleFiles = subtitleFiles;
            KeyId = keyId;
            // The protected folder is passed even when no DRM is used, so Package can always list
            // it for cleanup.
            ProtectedDirectory = protectedDirectory;
        }

        internal IList<FileInfo> VideoFiles { get; }
        internal IList<FileInfo> AudioFiles { get; }
        internal IList<FileInfo> SubtitleFiles { get; }
        internal Guid KeyId { get; }
        internal DirectoryInfo ProtectedDirectory { get; set; }
    }
}
