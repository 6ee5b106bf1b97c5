/*
 * Encodes one source video into several target representations. The source blob is downloaded
 * once, then each representation is encoded to a local MP4, validated against the source duration
 * and uploaded under the message's target location. Encode drives this loop with the helpers from
 * BaseEncodingProcessor and returns the uploaded blob locations in representation order. Encoder
 * failures raise exceptions that Encode logs and rethrows, while duration mismatches only produce
 * warnings.
 */
namespace Alsavex.EncodingWorkerRole
{
	#region

	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using Alsavex.Core.Events;
	using Alsavex.Core.Extensions;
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

	internal class VideoEncodingProcessor : BaseEncodingProcessor
	{
		/// <summary>
		/// An exception from any representation leaves the blobs already uploaded for earlier
		/// representations in storage, and the caller gets no partial list.
		/// </summary>
		internal static async Task<List<BlobFileLocation>> Encode(
			VideoEncodingMessage videoMessage,
			IBlobStorageClient blobStorageClient,
			ILocalStorageClient localStorageClient, 
			IVideoEncoder videoEncoder,
			IMediaInfoAnalyzer mediaInfoAnalyzer,
			ITransactionLogger jobLogger, 
			ProcessingToken token,
			IRetryLogger retryLogger,
			IWarningDispatcher warningDispatcher)
		{
			var downloadFolder = localStorageClient.GetDirectoryInfo(videoMessage.TenantId, videoMessage.JobId, "video-downloaded");
			var encodingFolder = localStorageClient.GetDirectoryInfo(videoMessage.TenantId, videoMessage.JobId, "video-encoded");

			try
			{
				jobLogger.Info(
					videoMessage,
					"Starting video encoding with {0} representations.".FormatWith(
						videoMessage.TargetRepresentations.Count));

				// We need to download the file only ONCE as we need to push it N times through FFMPEG
				var sourceFile = await DownloadFile(
					videoMessage.SourceFile, downloadFolder, localStorageClient, blobStorageClient, token, retryLogger);

				var blobs = new List<BlobFileLocation>();

				foreach (var targetRepresentation in videoMessage.TargetRepresentations)
				{
					jobLogger.Info(videoMessage, "Starting video encoding for representation {0}Kbps".FormatWith(targetRepresentation.BitrateInKbps));

					// we generate the encoding file name based on the encoding format and the target representation
					var fileName = "video-{0}-{1}-{2}k.mp4".FormatWith(videoMessage.EncodingSettings.Format, targetRepresentation.Height, targetRepresentation.BitrateInKbps);

					var encodedFile = localStorageClient.GetNewFileInfo(encodingFolder, fileName);

					EncodeVideo(sourceFile, videoMessage.SourceInfo, targetRepresentation, videoMessage.EncodingSettings, encodedFile, videoEncoder, token, retryLogger);

					ValidateVideo(encodedFile, videoMessage.SourceInfo, mediaInfoAnalyzer, token, warningDispatcher);

					var targetFile = new BlobFileLocation(videoMessage.TargetLocation, fileName);

					await UploadEncodedFile(targetFile, encodedFile, localStorageClient, blobStorageClient, token, retryLogger);

					blobs.Add(targetFile);

					jobLogger.Info(videoMessage, "Finished video encoding for representation {0}Kbps".FormatWith(targetRepresentation.BitrateInKbps));
				}
				return blobs;
			}
			catch (Exception exception)
			{
				jobLogger.Error(
					job: videoMessage, 
					message: "Video encoding exception '{0}'.".FormatWith(exception.Message), 
					exception: exception);
				throw;
			}
			finally
			{
				// Runs on both success and failure, so local files never outlive the job. It is awaited,
				// so a retry does not find its files deleted.
				await Cleanup(new List<DirectoryInfo> { downloadFolder, encodingFolder }, localStorageClient, retryLogger);
			}
		}

		/// <summary>
		/// Unlike audio, the caller creates the target file, and the source stream info plus the
		/// Format and OptimizeFor settings go to the encoder. A false Success on the result becomes
		/// an EnvironmentException that names the downloaded source file.
		/// </summary>
		private static void EncodeVideo(
			FileInfo sourceFile,
			VideoStreamInfo sourceInfo, 
			VideoRepresentation targetRepresentation, 
			VideoEncodingSettings encodingSettings, 
			FileInfo targetFile, 
			IVideoEncoder videoEncoder, 
			ProcessingToken token,
			IRetryLogger retryLogger)
		{
			var encodingResult = Retry.Execute(
				() =>
					videoEncoder.EncodeVideo(
						sourceFile, 
						targetFile, 
						sourceInfo, 
						targetRepresentation, 
						encodingSettings.Format, 
						encodingSettings.OptimizeFor,
						token),
				maxRetries: 1,
				logger: retryLogger.GetLogger());

			if (!encodingResult.Success)
			{
				throw new EnvironmentException(
					"Could not encode video file \"{0}\".".FormatWith(sourceFile.Name),
					encodingResult);
			}
		}

		/// <summary>
		/// Takes the first video stream the analyzer reports in the encoded file; the null check is
		/// outside the try, so what it throws stays an exception. Every representation is compared
		/// with the same source duration, given a 10-second span. A ContractException from that
		/// comparison becomes a warning that EncodingWorker logs under the current job. A source
		/// duration of zero or less skips the comparison with a warning.
		/// </summary>
		private static void ValidateVideo(
			FileInfo encodedFile,
			VideoStreamInfo sourceStreamInfo,
			IMediaInfoAnalyzer mediaInfoAnalyzer,
			ProcessingToken token,
			IWarningDispatcher warningDispatcher)
		{
			var info = mediaInfoAnalyzer.Analyze(encodedFile, token);

			var videoStreamInfo = info.FirstOrDefault(stream => stream.MediaType == MediaType.Video);
			Validator.Contract.ValidateIsNotNull(videoStreamInfo, "videoStream", "No video stream could be found after encoding.");

			if (sourceStreamInfo.Duration > TimeSpan.Zero)
			{
				try
				{
					Validator.Contract.ValidateDuration(sourceStreamInfo.Duration, videoStreamInfo.Duration, TimeSpan.FromSeconds(10), "video duration");
				}
				catch (ContractException exception)
				{
					warningDispatcher.Send(nameof(ValidateVideo), exception.Message);
				}
			}
			else
			{
				warningDispatcher.Send(nameof(ValidateVideo), "Source video stream duration is less or equal to zero timespan!");
			}
		}
	}
}
