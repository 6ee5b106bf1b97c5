/*
 * Encodes every audio stream of an audio job, one stream at a time. Each stream's source blob is
 * downloaded into a per-job local folder, encoded, checked against its source duration and
 * uploaded to its target blob. Encode drives the loop with the download, upload and cleanup
 * helpers inherited from BaseEncodingProcessor, and EncodeAudio and ValidateAudio handle a single
 * stream. A duration mismatch is sent out as a warning, while an encoder failure ends the job with
 * an exception.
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

	internal class AudioEncodingProcessor : BaseEncodingProcessor
	{
		/// <summary>
		/// Returns one EncodedFile per stream, in message order, pairing the uploaded blob with the
		/// stream's language; with no streams it returns an empty list. An exception from any
		/// stream is logged against the job and rethrown, so no partial list is returned and blobs
		/// already uploaded for earlier streams stay in storage.
		/// </summary>
		internal static async Task<List<EncodedFile>> Encode(
			AudioEncodingMessage audioMessage,
			IBlobStorageClient blobStorageClient,
			ILocalStorageClient localStorageClient,
			IAudioEncoder audioEncoder,
			IMediaInfoAnalyzer mediaInfoAnalyzer,
			ITransactionLogger jobLogger, 
			ProcessingToken token,
			IRetryLogger retryLogger,
			IWarningDispatcher warningDispatcher)
		{
			// Both folders are computed once per job, so every stream of the job shares them and
			// Cleanup removes them together.
			var downloadFolder = localStorageClient.GetDirectoryInfo(audioMessage.TenantId, audioMessage.JobId, "audio-downloaded");
			var encodingFolder = localStorageClient.GetDirectoryInfo(audioMessage.TenantId, audioMessage.JobId, "audio-encoded");

			try
			{
				jobLogger.Info(
					audioMessage,
					"Starting audio encoding with {0} streams.".FormatWith(
						audioMessage.Streams.Count));

				var blobs = new List<EncodedFile>();

				foreach (var audioStream in audioMessage.Streams)
				{
					jobLogger.Info(audioMessage, "Starting audio encoding for language {0}.".FormatWith(audioStream.Info.Language));

					var downloadedFile = await DownloadFile(
						audioStream.SourceFile, downloadFolder, localStorageClient, blobStorageClient, token, retryLogger);

					var encodedFile = EncodeAudio(audioStream, audioMessage.ReferenceVideoDuration, downloadedFile, encodingFolder, localStorageClient, audioEncoder, token, retryLogger);

					ValidateAudio(encodedFile, audioStream.Info, mediaInfoAnalyzer, token, warningDispatcher);

					var uploadedBlobFile = await UploadEncodedFile(audioStream.TargetFile, encodedFile, localStorageClient, blobStorageClient, token, retryLogger);

					blobs.Add(new EncodedFile { BlobFile = uploadedBlobFile, Language = audioStream.Info.Language });

					jobLogger.Info(audioMessage, "Finished audio encoding for language {0}.".FormatWith(audioStream.Info.Language));
				}

				return blobs;
			}
			catch (Exception exception)
			{
				jobLogger.Error(
					job: audioMessage, 
					message: "Audio encoding exception '{0}'.".FormatWith(exception.Message), 
					exception: exception);
				throw;
			}
			finally
			{
				// Runs on success and failure alike, so no local audio files outlive the job. It is
				// awaited, so a retry does not find its files deleted.
				await Cleanup(new List<DirectoryInfo> { downloadFolder, encodingFolder }, localStorageClient, retryLogger);
			}
		}

		/// <summary>
		/// Encodes into a file named after the stream's target blob, so the local name and the
		/// uploaded name match. The encoder reports failure through the result's Success flag,
		/// which is checked after Retry.Execute returns. A false result becomes an
		/// EnvironmentException that carries the result and names the source file; Encode then logs
		/// and rethrows it.
		/// </summary>
		private static FileInfo EncodeAudio(
			AudioStream audioStream,
			TimeSpan referenceDuration,
			FileInfo downloadedFile, 
			DirectoryInfo encodingFolder,
			ILocalStorageClient localStorageClient, 
			IAudioEncoder audioEncoder, 
			ProcessingToken token,
			IRetryLogger retryLogger)
		{
			var encodedFile = localStorageClient.GetNewFileInfo(encodingFolder, audioStream.TargetFile.FileName);

			var encodingResult = Retry.Execute(
				() =>
					audioEncoder.EncodeAudio(
						downloadedFile, encodedFile,
						referenceDuration,
						audioStream.Info.ChannelCount,
						audioStream.Info.Language,
						token),
				maxRetries: 1,
				logger: retryLogger.GetLogger());

			if (!encodingResult.Success)
			{
				throw new EnvironmentException(
					"Could not encode audio file \"{0}\".".FormatWith(audioStream.SourceFile.FileName),
					encodingResult);
			}

			return encodedFile;
		}

		/// <summary>
		/// Analyzes the encoded file and takes the first audio stream it reports. The null check
		/// sits outside the try, so what it throws is not turned into a warning. A
		/// ContractException from the duration comparison, which is given a 10-second span, goes
		/// through the dispatcher, and EncodingWorker logs it under the current job. A source
		/// duration of zero or less cannot be compared, so the comparison is skipped with a
		/// warning.
		/// </summary>
		private static void ValidateAudio(
			FileInfo encodedFile,
			AudioStreamInfo sourceStreamInfo,
			IMediaInfoAnalyzer mediaInfoAnalyzer, 
			ProcessingToken token,
			IWarningDispatcher warningDispatcher)
		{
			var info = mediaInfoAnalyzer.Analyze(encodedFile, token);

			var audioStreamInfo = info.FirstOrDefault(stream => stream.MediaType == MediaType.Audio);

			Validator.Contract.ValidateIsNotNull(audioStreamInfo, "audioStream", "No audio stream could be found after encoding.");

			if (sourceStreamInfo.Duration > TimeSpan.Zero)
			{
				try
				{
					Validator.Contract.ValidateDuration(sourceStreamInfo.Duration, audioStreamInfo.Duration, TimeSpan.FromSeconds(10), "audio duration");
				}
				catch (ContractException exception)
				{
					warningDispatcher.Send(nameof(ValidateAudio), exception.Message);
				}
			}
			else
			{
				warningDispatcher.Send(nameof(ValidateAudio), "Source audio stream duration is less or equal to zero timespan!");
			}
		}
	}
}
