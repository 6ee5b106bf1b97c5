/*
 * Stores, reads, copies, lists and deletes files in Azure blob storage, addressing each file by a
 * container name plus a relative path. Every container lookup first normalises the name through
 * GetValidContainerName. Uploads and downloads ask the encryption factory for a crypto service per
 * blob, streaming through it when one is returned and using the plain SDK transfer otherwise.
 * Listing, delete and existence calls run inside TimeoutExecution with fixed limits; uploads,
 * downloads and copies do not. Both constructors end in Init, which sets the blob client every
 * other member uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Alsavex.Core.Encryption;
using Alsavex.Core.Extensions;
using Alsavex.Core.FileStorage;
using Alsavex.Core.Processing;
using Alsavex.Core.Validation;
using Alsavex.Infrastructure.Filesystem;
using Alsavex.Infrastructure.LocalStorage;
using Alsavex.Messages.Core;

namespace Alsavex.Infrastructure.Blob
{
	public class AzureBlobStorageClient : IBlobStorageClient
	{
		private readonly AzureBlobEncryptionFactory _cryptoServiceFactory;
		private CloudBlobClient _blobClient;

		public AzureBlobStorageClient(string azureStorageConnectionString,
			AzureBlobEncryptionFactory cryptoServiceFactory)
		{
			_cryptoServiceFactory = cryptoServiceFactory;
			Init(azureStorageConnectionString);
		}

		public AzureBlobStorageClient(string credentialsName, string credentialsSecret,
			AzureBlobEncryptionFactory cryptoServiceFactory)
		{
			_cryptoServiceFactory = cryptoServiceFactory;

			var azureStorageConnectionString = string.Format(
				"DefaultEndpointsProtocol=https;AccountName={0};AccountKey={1};", credentialsName, credentialsSecret);
			// ExternalBlobEndpoint (e.g. "http://127.0.0.1:10000/{0}" for the storage emulator) replaces
			// the Azure blob host of external accounts; {0} is the account name.
			var externalBlobEndpoint = CloudConfigurationManager.GetSetting("ExternalBlobEndpoint");
			// An empty or missing setting leaves the default Azure endpoints derived from the
			// account name.
			if (!string.IsNullOrEmpty(externalBlobEndpoint))
				azureStorageConnectionString += "BlobEndpoint=" + string.Format(externalBlobEndpoint, credentialsName) + ";";
			Init(azureStorageConnectionString);
		}

		public async Task<BlobFileLocation> UploadFile(BlobFileLocation target, Stream sourceStream,
			ProcessingToken token)
		{
			// Only the upload path creates a missing container; downloads, copies and existence
			// checks resolve references without creating one.
			var blockBlob = GetFile(target, true);

			// The blob is first written empty, overwriting any previous content, so it exists
			// before the crypto service is chosen for it.
			blockBlob.UploadText(string.Empty);

			var cryptoService = _cryptoServiceFactory.GetCryptoService(blockBlob);
			if (cryptoService != null)
			{
				// Encrypted content goes through a blob write stream that the using block closes.
				// The plain path uploads the source stream directly while heartbeats are sent.
				using (var blockStream = await blockBlob.OpenWriteAsync())
				{
					await cryptoService.EncryptStream(sourceStream, blockStream, token);
				}
			}
			else
			{
				await blockBlob.UploadFromStreamAsync(sourceStream).AwaitAndSendHeartbeats(token);
			}

			// Refreshes the local properties from the server, so SetProperties, which sends the
			// whole property set, changes only the content type.
			blockBlob.FetchAttributes();

			// Extensions the mapper does not know get application/octet-stream.
			blockBlob.Properties.ContentType = FileExtensionToMimeMapper.Map(target.FileName, "application/octet-stream");
			blockBlob.SetProperties();

			return target;
		}

		public async Task DownloadFile(BlobFileLocation source, string targetLocalFile, ProcessingToken token)
		{
			var blockBlob = GetFile(source);

			var folder = Path.GetDirectoryName(targetLocalFile);
			IoHelper.EnsureDirectoryExists(folder);
			IoHelper.EnsureTargetFileDoesNotExist(targetLocalFile);

			var cryptoService = _cryptoServiceFactory.GetCryptoService(blockBlob);
			if (cryptoService != null)
			{
				var context = new OperationContext();
				// Every request of the read stream carries If-Match '*', which matches any
				// existing version of the blob rather than one particular ETag.
				context.SendingRequest += (sender, e) => { e.Request.Headers["if-match"] = "*"; };

				using (var blockStream = await blockBlob.OpenReadAsync(null, null, context))
				{
					using (var targetStream = new FileStream(targetLocalFile, FileMode.Create, FileAccess.Write))
					{
						await cryptoService.DecryptStream(blockStream, targetStream, token);
					}
				}
			}
			else
			{
				// Without a crypto service, the SDK writes the file directly with FileMode.Create
				// while heartbeats are sent.
				await blockBlob.DownloadToFileAsync(targetLocalFile, FileMode.Create).AwaitAndSendHeartbeats(token);
			}
		}

		public BlobFileLocation CopyFile(BlobFileLocation sourceFileLocation, BlobFileLocation targetFileLocation)
		{
			var sourceBlob = GetFile(sourceFileLocation);
			var targetBlob = GetFile(targetFileLocation);
			// Blocks the caller until the server-side copy finishes or fails.
			DoCopyFile(sourceBlob, targetBlob).Wait();
			return targetFileLocation;
		}

		public IEnumerable<BlobFileLocation> GetFiles(BlobLocation blobLocation)
		{
			return TimeoutExecution.Execute(() =>
			{
				var blobContainer = GetBlobContainer(blobLocation.ContainerName, false);
				var blobFilePath = blobLocation.RelativeFolderPath();
				// An empty folder path becomes a null prefix, which lists the whole container.
				if (string.IsNullOrEmpty(blobFilePath))
				{
					blobFilePath = null;
				}
				using (var waitHandle = new AutoResetEvent(false))
				{
					try
					{
						// Segments of at most 100 blobs are listed until no continuation is left.
						var files = new List<BlobFileLocation>();
						var continuationToken = new BlobContinuationToken();
						do
						{
							var result = blobContainer.ListBlobsSegmented(
								blobFilePath /*prefix*/, true /*useFlatBlobListing*/, BlobListingDetails.None,
								100 /*max items, value between 1 and 5000, maximum number of URLs allowed in a REST headers is 8K bytes*/,
								continuationToken, new BlobRequestOptions {MaximumExecutionTime = TimeSpan.FromMinutes(1), ServerTimeout = TimeSpan.FromMinutes(1)}, null);
							files.AddRange(result.Results.Select(ToFileLocation));
							continuationToken = result.ContinuationToken;
						}
						while (continuationToken != null);
						return files;
					}
					catch (Exception)
					{
						// If the synchronous listing throws, the same paged listing is retried
						// through Begin/End calls. The AutoResetEvent resets after each wait, so
						// one handle serves every page.
						try
						{
							var files = new List<BlobFileLocation>();
							BlobContinuationToken continuationToken = null;
							do
							{
								var operation = blobContainer.BeginListBlobsSegmented(
									blobFilePath /*prefix*/, true /*useFlatBlobListing*/, BlobListingDetails.None,
									100, continuationToken,
									new BlobRequestOptions {MaximumExecutionTime = TimeSpan.FromMinutes(1), ServerTimeout = TimeSpan.FromMinutes(1)}, null, ar => waitHandle.Set(), null);

								waitHandle.WaitOne();
								var result = blobContainer.EndListBlobsSegmented(operation);
								files.AddRange(result.Results.Select(ToFileLocation));
								continuationToken = result.ContinuationToken;
							}
							while (continuationToken != null);
							return files;
						}
						catch (Exception)
						{
							// The last fallback lists one level only, so nested blobs come back as
							// CloudBlobDirectory items, which ToFileLocation maps by their prefix.
							var results = blobContainer.ListBlobs(blobFilePath /*prefix*/, false /*useFlatBlobListing*/, BlobListingDetails.None);
							return results.Select(ToFileLocation).ToList();
						}
					}
				}
			}, TimeSpan.FromSeconds(180), "Download from blob location could not be completed for this location: " + blobLocation);
		}

		/// <summary>
		/// The location from the container and blob name, not from the URI path, which on the
		/// storage emulator starts with the account name.
		/// </summary>
		private static BlobFileLocation ToFileLocation(IListBlobItem item)
		{
			// For example, container 'data' and blob 'in/a.csv' give 'data/in/a.csv', and a
			// directory item 'in/' gives 'data/in/'.
			return new BlobFileLocation(item.Container.Name + "/" + ((item as CloudBlob)?.Name ?? ((CloudBlobDirectory) item).Prefix));
		}

		private static async Task DoCopyFile(CloudBlockBlob sourceBlob, CloudBlockBlob targetBlob)
		{
			await targetBlob.StartCopyAsync(sourceBlob);
			// Polls every 100 ms, refreshing the target's copy state from the server each time.
			while (targetBlob.CopyState.Status == CopyStatus.Pending)
			{
				await Task.Delay(100);
				await targetBlob.FetchAttributesAsync();
			}

			// Any final state other than Success throws.
			if (targetBlob.CopyState.Status != CopyStatus.Success)
				throw new ApplicationException("Rename failed: " + targetBlob.CopyState.Status);
		}

		public void Delete(BlobLocation blobLocation)
		{
			TimeoutExecution.Execute(() =>
			{
				// The container is created if missing, even when the next step deletes it.
				var blobContainer = GetBlobContainer(blobLocation.ContainerName, true);
				// No folder name means the whole container is deleted.
				if (string.IsNullOrEmpty(blobLocation.FolderName))
				{
					blobContainer.Delete();
				}
				else
				{
					var blobFilePath = blobLocation.RelativeFolderPath();
					// A non-flat listing returns only the folder's direct children. Subfolders
					// come back as directory items, which the type check skips, so blobs inside
					// them stay.
					var blobs = blobContainer.GetDirectoryReference(blobFilePath).ListBlobs(false, // useFlatBlobListing
						BlobListingDetails.None);
					foreach (var blob in blobs)
					{
						var blobFile = blob as CloudBlockBlob;
						if (blobFile != null)
						{
							blobFile.DeleteIfExists();
						}
					}
				}
			}, TimeSpan.FromSeconds(30)); //Delete container/blobs
		}

		public void Delete(BlobFileLocation blobLocation)
		{
			TimeoutExecution.Execute(() =>
			{
				var blockBlob = GetFile(blobLocation);
				blockBlob.DeleteIfExists();
			}, TimeSpan.FromSeconds(15)); //Delete blob file
		}

		public bool FileExists(BlobFileLocation fileLocation)
		{
			return TimeoutExecution.Execute(() => GetFile(fileLocation).Exists(), TimeSpan.FromSeconds(30)); //BlobExists
		}

		public IEnumerable<ExternalFolderInfo> GetContainers()
		{
			return TimeoutExecution.Execute(() =>
			{
				return _blobClient.ListContainers().Select(container =>
				{
					// Each container is listed flat, so its size includes block blobs at every
					// depth. All containers share the one 30-second limit, since ToList runs
					// inside it.
					var blobs = container.ListBlobs(null, true);
					var containerSize = blobs.OfType<CloudBlockBlob>().Sum(b => b.Properties.Length);

					return new ExternalFolderInfo(container.Name, containerSize);
				}).ToList();
			}, TimeSpan.FromSeconds(30)); //List containers
		}

		private void Init(string connectionString)
		{
			// Parse throws on a malformed connection string, so a bad string fails construction.
			CloudStorageAccount storageAccount = CloudStorageAccount.Parse(connectionString);

			_blobClient = storageAccount.CreateCloudBlobClient();
			_blobClient.ListContainers();
		}

		private CloudBlobContainer GetBlobContainer(string containerName, bool createIfNotExists)
		{
			containerName = GetValidContainerName(containerName);
			CloudBlobContainer container = _blobClient.GetContainerReference(containerName);
			if (createIfNotExists)
			{
				// Permissions are set only when this call created the container, so new containers
				// are private and existing ones keep their access.
				if (container.CreateIfNotExists())
				{
					container.SetPermissions(new BlobContainerPermissions
					                         {
						                         PublicAccess = BlobContainerPublicAccessType.Off
					                         });
				}
			}

			return container;
		}

		/// <summary>
		/// Validates the container name and corrects the casing.
		/// </summary>
		/// <example>
		/// MyContainer → mycontainer
		/// </example>
		/// <remarks>
		/// Rules for naming a container (see http://msdn.microsoft.com/en-us/library/dd135715.aspx)
		/// - Container names must start with a letter or number, and can contain only letters, numbers, and the dash (-) character.
		/// - Two or more consecutive dash characters aren't permitted in container names.
		/// - All letters in a container name must be lowercase.
		/// - Container names must be from 3 through 63 characters long.
		/// </remarks>
		internal static string GetValidContainerName(string containerName)
		{
			containerName.ValidateIsNotNull("containerName");

			containerName = containerName.ToLower(); // fix casing first
			// For example, 'Data_Set 1' becomes 'data_set 1' and then 'dataset1'.
			containerName = Regex.Replace(containerName, @"[^a-z0-9-]", ""); // replace invalid chars
			// A short name is padded with zeros, so 'A' becomes 'a00'; a name over 63 characters
			// keeps its first 63.
			if (containerName.Length < 3) containerName = containerName.PadRight(3, '0'); // fix min length
			if (containerName.Length > 63) containerName = containerName.Substring(0, 63); // fix max length

			return containerName;
		}

		private CloudBlockBlob GetFile(BlobFileLocation fileLocation, bool createIfNotExists = false)
		{
			var blobContainer = GetBlobContainer(fileLocation.ContainerName, createIfNotExists);
			return blobContainer.GetBlockBlobReference(fileLocation.RelativeFilePath());
		}
	}
}
