/*
 * Takes packaging-publishing jobs from a queue and, for each message, runs these steps in order:
 * download with optional protection, packaging, validation of the packaged manifest, upload to
 * external storage, then local cleanup. A PackagingProcessor and a PublishingProcessor are created
 * per message, while the worker holds the shared clients, bus and loggers handed in by the role.
 * Each finished stage publishes an event (IContentProtected, IContentPackaged, IContentPublished)
 * on the bus, so an exception in a later stage leaves the earlier events already published.
 * Warnings sent through the dispatcher during a job are logged under that job's id, which is kept
 * in a field set per message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Alsavex.Core.Configuration;
using System.Threading.Tasks;
using Alsavex.Core.Events;
using Alsavex.Core.Extensions;
using Alsavex.Core.FileStorage;
using Alsavex.Core.Logging;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.MessagePublishing;
using Alsavex.Core.NServiceBus;
using Alsavex.Core.Processing;
using Alsavex.Core.Queue;
using Alsavex.Core.Validation;
using Alsavex.Core.Worker;
using Alsavex.Messages;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;
using Alsavex.Messages.Queue;
using Alsavex.PackagingPublishingWorkerRole.Protection;
using Alsavex.WorkerRole;

namespace Alsavex.PackagingPublishingWorkerRole
{
	internal class PackagingPublishingWorker : QueueBasedWorker, IWorker, IDisposable
	{
		private readonly IMessageQueuer<PackagingPublishingMessage> _messageDequeuer;
		private readonly TextMessagePublishingFormatter _eventTextFormatter = new TextMessagePublishingFormatter();
		private readonly IBlobStorageClient _blobStorageClient;
		private readonly ILocalStorageClient _localStorageClient;
		private readonly IFileStorageFactory _fileStorageFactory;
		private readonly IPackager _packager;
		private readonly IProtector _protector;
		private readonly IPublishOnlyServiceBus _publishOnlyServiceBus;
		private readonly IMediaInfoAnalyzer _mediaInfoAnalyzer;
		private readonly ITransactionLogger _transactionLogger;
		private readonly IRetryLogger _retryLogger;
		private readonly IWarningDispatcher _warningDispatcher;
		private readonly IFinalErrorNotifier<IFinalContentPackagingPublishingError> _finalErrorNotifier;
		/// <summary>
		/// The id of the job being worked on; warnings are logged under it.
		/// </summary>
		private Guid _currentTransactionId = Guid.Empty;

		internal PackagingPublishingWorker(IMessageQueuer<PackagingPublishingMessage> messageDequeuer, IBlobStorageClient blobStorageClient, ILocalStorageClient localStorageClient,
			IFileStorageFactory fileStorageFactory, IPackager packager, IProtector protector, IPublishOnlyServiceBus publishOnlyServiceBus, IMediaInfoAnalyzer mediaInfoAnalyzer,
			ITransactionLogger transactionLogger, IFinalErrorNotifier<IFinalContentPackagingPublishingError> finalErrorNotifier, IRetryLogger retryLogger, IWarningDispatcher warningDispatcher)
		{
			_messageDequeuer = messageDequeuer;
			_blobStorageClient = blobStorageClient;
			_localStorageClient = localStorageClient;
			_fileStorageFactory = fileStorageFactory;
			_packager = packager;
			_protector = protector;
			_publishOnlyServiceBus = publishOnlyServiceBus;
			_mediaInfoAnalyzer = mediaInfoAnalyzer;
			_transactionLogger = transactionLogger;
			_retryLogger = retryLogger;
			_warningDispatcher = warningDispatcher;
			_finalErrorNotifier = finalErrorNotifier;

			// Subscribing here means every warning sent on this dispatcher reaches
			// WarningMessagesHandler until Dispose removes the handler.
			warningDispatcher.OnWarningMessage += WarningMessagesHandler;
		}

		private void WarningMessagesHandler(object sender, IWarningMessageEventArgs e)
		{
			// Warnings that arrive before the first message has set a job id are dropped. After
			// that, the id keeps the last job's value until the next message replaces it.
			if (_currentTransactionId == Guid.Empty)
				return;

			_transactionLogger.Warn(_currentTransactionId, $"{sender} - {e.Message}");
		}

		private void InitGlobalTransactionId(IHaveBasicJobProperties message)
		{
			_currentTransactionId = message.JobId;
		}

		public async Task<bool> StartNewWorkIfThereIsAny(CancellationToken cancellationToken)
		{
			// The base helper receives the per-message handler below along with the logger, bus
			// and final error notifier. The handler reports failure by throwing and returns
			// nothing on success.
			return await StartWorkIfThereIsAnyMessage<PackagingPublishingMessage, IFinalContentPackagingPublishingError>(_messageDequeuer,
				async (message, token) =>
				{
					// Set first so that warnings raised in any later stage of this job are logged
					// under its id.
					InitGlobalTransactionId(message);

					var packagingProcessor = new PackagingProcessor(_blobStorageClient, _localStorageClient, _protector, _packager, _transactionLogger, _retryLogger);

					// The returned settings carry the key id checked below and are passed on to
					// the packaging call.
					var packagingSettings = await ExecuteAndRetryAsync(() => packagingProcessor.DownloadAndProtectIfNeeded(message, token), 1, _retryLogger, "Package Video");

					// DRM applies whenever the message carries a Base64 content key that is not
					// null, even an empty one.
					if (message.UseDrmProtection())
					{
						// A protected job with an empty key id throws NoRetriesException before
						// any event is published, so no IContentProtected event goes out with
						// Guid.Empty.
						if (packagingSettings.KeyId == Guid.Empty)
						{
							var validationError = "If DRM protection was applied, a valid, non-empty key id must be set.";

							throw new NoRetriesException(validationError, validationError);
						}

						_publishOnlyServiceBus.Publish(
							(IContentProtected e) =>
							{
								e.SetBasicJobProperties(message);
								e.KeyId = packagingSettings.KeyId;

								_transactionLogger.Trace(message, _eventTextFormatter.Format(e));
							});
					}

					// Packaging runs only after the protection event has been published, using the
					// settings returned by the download step.
					var packagingResult = ExecuteAndRetry(() => packagingProcessor.Package(message, packagingSettings, token), 1, _retryLogger, "Package Files");

					// A null subtitle list is replaced by an empty one, so the subtitle count
					// check then expects zero subtitle streams. Validation runs before
					// IContentPackaged, so a failed hard check stops the job before that event and
					// before cleanup.
					ValidatePackaging(packagingResult.PackageDirectory, packagingResult.ManifestFileName, message.SourceVideoStreamInfo, message.SourceAudioStreamInfos, message.SubtitleFiles ?? new List<EncodedFile>(), token, _warningDispatcher);

					_publishOnlyServiceBus.Publish(
						(IContentPackaged e) =>
						{
							e.SetBasicJobProperties(message);
							// Counts every file under the package directory, subfolders included,
							// at the moment the event is built.
							e.FileCount = packagingResult.PackageDirectory.GetFiles("*.*", SearchOption.AllDirectories).Length;
							e.ManifestFileName = packagingResult.ManifestFileName;

							_transactionLogger.Trace(message, _eventTextFormatter.Format(e));
						});

					var publisher = new PublishingProcessor(message, _fileStorageFactory, _localStorageClient, _transactionLogger);
					// Progress callbacks from the publisher are ignored.
					Action<int> publishProgress = uploadIndex => { };

					var publishResult = ExecuteAndRetry(() => publisher.Publish(packagingResult.PackageDirectory, publishProgress, token), 3, _retryLogger, "Publish Files");
						// we retry here a few times in case any storage upload often fails for a packaged file -> full retry

					_publishOnlyServiceBus.Publish(
						(IContentPublished evt) =>
						{
							evt.SetBasicJobProperties(message);

							evt.Provider = message.PublishSettings.Provider;
							evt.RelativePublishStoragePath = publishResult.RelativePublishStoragePath;
							evt.ManifestFileName = packagingResult.ManifestFileName;
							evt.FileCount = publishResult.FileCount;
							evt.TotalSizeInBytes = publishResult.TotalSizeInBytes;

							_transactionLogger.Trace(message, _eventTextFormatter.Format(evt));
						});

					// Cleanup is reached only when every earlier step succeeded. It receives the
					// outer cancellation token, not the processing token.
					Cleanup(packagingResult.CleanupFolders, _localStorageClient, cancellationToken, _retryLogger);
				}, _transactionLogger, _publishOnlyServiceBus, _finalErrorNotifier, cancellationToken);
		}

		/// <summary>
		/// Checks the packaged manifest against the source stream info. Missing video, mismatched
		/// audio or subtitle counts and a missing language match are hard checks that are not
		/// caught here, so they propagate and fail the job. Duration mismatches and non-positive
		/// source durations only become warnings through the dispatcher.
		/// </summary>
		private void ValidatePackaging(DirectoryInfo packageDirectory, string manifestFileName, VideoStreamInfo sourceVideoStreamInfo, List<AudioStreamInfo> sourceAudioStreamInfos,
	List<EncodedFile> subtitleFiles, ProcessingToken token, IWarningDispatcher warningDispatcher)
		{
			var manifestFile = new FileInfo(Path.Combine(packageDirectory.FullName, manifestFileName));

			var mediaStreams = _mediaInfoAnalyzer.Analyze(manifestFile, token);

			// Signals liveness on the processing token once the manifest analysis is done, before
			// any check runs.
			token.SendHeartbeat();

			var packagedVideoStream = mediaStreams.FirstOrDefault(stream => stream.MediaType == MediaType.Video);
			var packagedAudioStreams = mediaStreams.Where(stream => stream.MediaType == MediaType.Audio).ToList();
			var packagedSubtitleStreams = mediaStreams.Where(stream => stream.MediaType == MediaType.Subtitle).ToList();

			Validator.Contract.ValidateIsNotNull(packagedVideoStream, "videoStream", "The manifest does not contain a video stream");
			Validator.Contract.ValidateIsTrue(packagedAudioStreams.Count == sourceAudioStreamInfos.Count, "audioStreams",
				$"There were {sourceAudioStreamInfos.Count} source audio streams(s) but the manifest contains {packagedAudioStreams.Count} stream(s).");

			Validator.Contract.ValidateIsTrue(packagedSubtitleStreams.Count == subtitleFiles.Count, "subtitleStreams",
				$"There were {subtitleFiles.Count} source subtitle files but the manifest contains {packagedSubtitleStreams.Count} subtitle(s).");

			if (sourceVideoStreamInfo.Duration > TimeSpan.Zero)
			{
				try
				{
					// Only a ContractException from the duration comparison is turned into a
					// warning. A source duration of zero or less skips the comparison and sends a
					// warning instead.
					Validator.Contract.ValidateDuration(sourceVideoStreamInfo.Duration, packagedVideoStream.Duration, TimeSpan.FromSeconds(10), "video duration");
				}
				catch (ContractException e)
				{
					warningDispatcher.Send(nameof(ValidatePackaging), e.Message);
				}
			}
			else
			{
				warningDispatcher.Send(nameof(ValidatePackaging), "Source video stream duration is less or equal to zero timespan!");
			}

			foreach (var sourceAudioStream in sourceAudioStreamInfos)
			{
				// Matching is by language only and takes the first hit, so source streams that
				// share a language all match the same packaged stream.
				var packagedAudioStream = packagedAudioStreams.FirstOrDefault(stream => stream.Language == sourceAudioStream.Language);

				Validator.Contract.ValidateIsNotNull(packagedAudioStream, nameof(packagedAudioStream),
					$"The manifest does not contain an audio stream for the language {sourceAudioStream.Language}");

				if (sourceAudioStream.Duration > TimeSpan.Zero)
				{
					try
					{
						Validator.Contract.ValidateDuration(sourceAudioStream.Duration, packagedAudioStream.Duration, TimeSpan.FromSeconds(10), "audio duration");
					}
					catch (ContractException e)
					{
						warningDispatcher.Send(nameof(ValidatePackaging), e.Message);
					}
				}
				else
				{
					warningDispatcher.Send(nameof(ValidatePackaging), "Source audio stream duration is less or equal to zero timespan!");
				}
			}

			// Subtitles get only a presence check by language; no duration is compared.
			foreach (var sourceSubtitleStream in subtitleFiles)
			{
				var packagedSubtitleStream = packagedSubtitleStreams.FirstOrDefault(stream => stream.Language == sourceSubtitleStream.Language);

				Validator.Contract.ValidateIsNotNull(packagedSubtitleStream, nameof(packagedSubtitleStream),
					$"The manifest does not contain an subtitle stream for the language {sourceSubtitleStream.Language}");
			}
		}

		/// <summary>
		/// Deletion runs on a background task that the caller does not await, so the job handler
		/// returns before the folders are removed and errors there do not reach the job. If the
		/// token is already cancelled when Task.Run is called, the task never starts and nothing is
		/// deleted.
		/// </summary>
		protected static void Cleanup(List<DirectoryInfo> cleanupDirectories, ILocalStorageClient localStorageClient, CancellationToken cancellationToken, IRetryLogger retryLogger)
		{
			Task.Run(async () =>
			{
				foreach (var directory in cleanupDirectories)
				{
					Retry.Execute(() =>
					{
						// The existence check lets a folder that is already gone, or listed twice,
						// be skipped instead of deleted again.
						if (directory.Exists)
						{
							localStorageClient.Delete(directory);
						}
					}, null, 3, 250, retryLogger.GetLogger());
				}
			}, cancellationToken);
		}

		public void Dispose()
		{
			// Removing the handler stops the dispatcher from calling back into this worker after
			// disposal.
			_warningDispatcher.OnWarningMessage -= WarningMessagesHandler;
			_publishOnlyServiceBus?.Dispose();
		}
	}
}
