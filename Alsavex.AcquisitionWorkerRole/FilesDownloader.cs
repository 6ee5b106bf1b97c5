/*
 * Downloads all content at a configured external location into a local working directory.
 * DownloadFiles builds a Uri from the settings and asks the storage factory for a matching
 * external client using the provider, credentials, AES key and IV. It then hands the download to
 * Retry.Execute and returns the list of downloaded files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alsavex.Core.FileStorage;
using Alsavex.Core.Logging;
using Alsavex.Core.Processing;
using Alsavex.Core.Validation;
using Alsavex.Messages.Core;

namespace Alsavex.AcquisitionWorkerRole
{
    internal class FilesDownloader
    {
        private readonly ILocalStorageClient _localStorageClient;
        private readonly IRetryLogger _retryLogger;
        private readonly IFileStorageFactory _storageFactory;

        internal FilesDownloader(IFileStorageFactory storageFactory, ILocalStorageClient localStorageClient,
            IRetryLogger retryLogger)
        {
            _localStorageClient = localStorageClient;
            _retryLogger = retryLogger;
            _storageFactory = storageFactory;
        }

        internal List<FileInfo> DownloadFiles(ContentLocationSettings settings,
            DirectoryInfo workingDirectory, Action<ushort, string> progress, ProcessingToken token)
        {
            // Checking here means a cancelled token stops the call before any client is created.
            token.ThrowIfCancellationRequested();

            var uri = new Uri(settings.UriPath);

            // Every attempt inside Retry.Execute reuses this one client, which is disposed only
            // after Retry.Execute returns or throws.
            using (IExternalFilesClient client = _storageFactory.GetExternalFilesClient(
                settings.Provider, settings.CredentialsName, settings.CredentialsSecret,
                uri, settings.Base64AesKey, settings.Base64AesIv))
            {
                return Retry.Execute(() =>
                {
                    Validator.Contract.ValidateIsNotNull(client, "client");
                    return client.DownloadEverything(workingDirectory, _localStorageClient, progress, token);
                }, null, 3, 250, _retryLogger.GetLogger());
            }
        }
    }
}
