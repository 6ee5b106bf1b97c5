/*
 * Uploads the files of a finished package directory to the external storage named in the message's
 * publish settings, then reports where the files went, how many there were and their total size.
 * Publish builds the target URI and derives a relative storage path from it. It then creates that
 * directory through a client from the file storage factory and uploads each local file under its
 * own name, retrying each upload separately.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alsavex.Core.FileStorage;
using Alsavex.Core.Logging;
using Alsavex.Core.Processing;
using Alsavex.Core.Text;
using Alsavex.Core.Validation;
using Alsavex.Messages;
using Alsavex.Messages.Core;
using Alsavex.Messages.Queue;

namespace Alsavex.PackagingPublishingWorkerRole
{
	internal class PublishingProcessor
	{
		private readonly PackagingPublishingMessage _message;
		private readonly IFileStorageFactory _fileStorageFactory;
		private readonly ILocalStorageClient _localStorageClient;
		private readonly ITransactionLogger _transactionLogger;

		internal PublishingProcessor(PackagingPublishingMessage message, IFileStorageFactory fileStorageFactory, ILocalStorageClient localStorageClient, ITransactionLogger transactionLogger)
		{
			_message = message;
			_fileStorageFactory = fileStorageFactory;
			_localStorageClient = localStorageClient;
			_transactionLogger = transactionLogger;
		}

		internal PublishResult Publish(DirectoryInfo sourceDirectory, Action<int> publishProgress, ProcessingToken token)
		{
			var publishSettings = _message.PublishSettings;

			var uri = BuildPublishUri(publishSettings);

			var publishResult = new PublishResult { RelativePublishStoragePath = Uri.UnescapeDataString(uri.AbsolutePath.Trim('/', '\\')) };

			using (var client = _fileStorageFactory.GetExternalFilesClient(publishSettings.Provider, publishSettings.CredentialsName, publishSettings.CredentialsSecret, uri))
			{
				_transactionLogger.Info(_message, $"Publishing files from {sourceDirectory}.");

				client.CreateDirectory(publishResult.RelativePublishStoragePath);
				var publishedFiles = new List<FileInfo>();

				// FileCount and the published list grow only after an upload returns, so the
				// totals describe uploaded files.
				foreach (var sourceFile in _localStorageClient.GetFiles(sourceDirectory))
				{
					Retry.Execute(() => client.UploadFile(sourceFile, publishResult.RelativePublishStoragePath, sourceFile.Name, token), null, 20, 30000, null);
					publishResult.FileCount++;
					publishedFiles.Add(sourceFile);
				
					publishProgress(publishResult.FileCount);

				}

				publishResult.TotalSizeInBytes = _localStorageClient.CalculateTotalFilesSize(publishedFiles);

				_transactionLogger.Info(_message, $"Published {publishedFiles.Count} files with a total size of {publishResult.TotalSizeInBytes.ToBytesString()}.");
			}

			return publishResult;
		}

		private static Uri BuildPublishUri(ContentLocationSettings publishSettings)
		{
			Uri uri;

			switch (publishSettings.Provider)
			{
				case StorageProvider.Ftps:
					if (!Uri.TryCreate(publishSettings.UriPath, UriKind.Absolute, out uri))
					{
						Validator.Contract.ValidateIsTrue(false, "UriPath", "The URI is not a valid absolute URI.");
					}
					break;
				case StorageProvider.AzureBlob:
					if (!Uri.TryCreate(publishSettings.UriPath, UriKind.Absolute, out uri))
					{
						// uri path doesn't start with scheme
						uri = new UriBuilder("https", publishSettings.CredentialsName + ".blob.core.windows.net", 443,
							string.IsNullOrEmpty(publishSettings.UriPath) ? "published" : publishSettings.UriPath).Uri;
					}
					break;
				default: throw new NotImplementedException("Only FTPS and Azure Blob Storage provider are implemented at the moment.");
			}

			return uri;
		}
	}

	/// <summary>
	/// Holds the values filled in by Publish, which the worker copies into the IContentPublished
	/// event.
	/// </summary>
	internal class PublishResult
	{
		internal string RelativePublishStoragePath { get; set; }
		internal int FileCount { get; set; }
		internal long TotalSizeInBytes { get; set; }
	}
}
