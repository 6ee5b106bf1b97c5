/*
 * Holds the blob transfer and cleanup steps shared by the audio and video processors. DownloadFile
 * copies a source blob to a local file, UploadEncodedFile pushes an encoded file to its target
 * blob, and Cleanup deletes the job's local folders. Each blob or disk operation runs inside
 * Retry, using the logger obtained from the IRetryLogger.
 */
namespace Alsavex.EncodingWorkerRole
{
	#region

	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Threading.Tasks;
	using Alsavex.Core.FileStorage;
	using Alsavex.Core.Logging;
	using Alsavex.Core.MediaProcessing;
	using Alsavex.Core.Processing;
	using Alsavex.Core.Validation;
	using Alsavex.Messages;
	using Alsavex.Messages.Core;
	using Alsavex.Messages.Queue;
	using Alsavex.WorkerRole;

	#endregion

	internal abstract class BaseEncodingProcessor
	{
		#region Methods

		protected static async Task<FileInfo> DownloadFile(
			BlobFileLocation sourceBlob, DirectoryInfo downloadFolder, 
			ILocalStorageClient localStorageClient, IBlobStorageClient blobStorageClient, 
			ProcessingToken token, IRetryLogger retryLogger)
		{
			// The path is fixed before the retry, so every attempt writes to the same local file.
			var downloadFile = localStorageClient.GetNewFileInfo(downloadFolder, sourceBlob.FileName);

			await Retry.ExecuteAsync(
				async () =>
					{
						await blobStorageClient.DownloadFile(sourceBlob, downloadFile.FullName, token);
					}, 
				logger: retryLogger.GetLogger());

			return await Task.FromResult(downloadFile);
		}

		protected static async Task<BlobFileLocation> UploadEncodedFile(
			BlobFileLocation targetBlob, 
			FileInfo encodedFile, 
			ILocalStorageClient localStorageClient,
			IBlobStorageClient blobStorageClient,
			ProcessingToken token, 
			IRetryLogger retryLogger)
		{
			await Retry.ExecuteAsync(
				async () =>
					{
						// The stream is opened inside the retried lambda, so each attempt reads
						// the file from its start. The using closes the stream even when the
						// upload throws.
						using (var uploadStream = localStorageClient.GetReadStream(encodedFile))
						{
							await blobStorageClient.UploadFile(targetBlob, uploadStream, token);
						}
					}, 
				logger: retryLogger.GetLogger());

			return targetBlob;
		}

		protected static Task Cleanup(
			List<DirectoryInfo> cleanupDirectories, 
			ILocalStorageClient localStorageClient, 
			IRetryLogger retryLogger)
		{
			// Callers wait for the deletion: a retry of the encode, or the next encoding of the same
			// job, works in the same folders. The returned task does not fault, so a failed deletion
			// is not thrown to them.
			return Task.WhenAny(Task.Run(
				async () =>
					{
						foreach (var directory in cleanupDirectories)
						{
							Retry.Execute(
								() =>
									{
										// Folders that do not exist are skipped and never passed
										// to Delete.
										if (directory.Exists)
										{
											localStorageClient.Delete(directory);
										}
									}, 
								logger: retryLogger.GetLogger());
						}
					}));
		}

		#endregion
	}
}
