/*
 * Polls two queues for encoding jobs, video first and audio second. Each job runs through the
 * matching processor, with the whole encode retried, and then an event carrying the encoded files
 * is published. Dequeuing, final-error notification and the ProcessingToken come from
 * QueueBasedWorker's StartWorkIfThereIsAnyMessage, which receives the per-job delegate. The worker
 * listens to the warning dispatcher, so validation warnings raised inside a processor are written
 * to the log of the current job. Dispose removes that subscription and disposes the service bus.
 */
namespace Alsavex.EncodingWorkerRole
{
	#region

	using System;
	using System.Threading;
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
	using Alsavex.Messages.Core;
	using Alsavex.Messages.Events;
	using Alsavex.Messages.Queue;
	using Alsavex.WorkerRole;

	#endregion

	internal class EncodingWorker : QueueBasedWorker, IWorker, IDisposable
	{
		#region Fields

		private readonly IMessageQueuer<AudioEncodingMessage> _audioDequeuer;

		private readonly IBlobStorageClient _blobStorageClient;

		private readonly IMessageQueuer<VideoEncodingMessage> _videoDequeuer;

		private readonly IFinalErrorNotifier<IFinalEncodingError> _finalErrorNotifier;

		private readonly ILocalStorageClient _localStorageClient;

		private readonly IMediaInfoAnalyzer _mediaInfoAnalyzer;

		private readonly IPublishOnlyServiceBus _publishOnlyServiceBus;

		private readonly ITransactionLogger _transactionLogger;

		private readonly IWarningDispatcher _warningDispatcher;

		private readonly IRetryLogger _retryLogger;

		private readonly IAudioEncoder _audioEncoder;

		private readonly IVideoEncoder _videoEncoder;

		private readonly TextMessagePublishingFormatter _eventTextFormatter = new TextMessagePublishingFormatter();

		/// <summary>
		/// Given to ExecuteAndRetryAsync for both job kinds. The retried lambda calls Encode from
		/// scratch, and Encode clears its folders in finally, so a new try does not reuse an
		/// earlier try's local files.
		/// </summary>
		private const int MaxRetries = 1;

		/// <summary>
		/// Stays Guid.Empty until the first job arrives; then it is the id of the job being worked on.
		/// </summary>
		private Guid _currentTransactionId = Guid.Empty;

		internal EncodingWorker(
			IMessageQueuer<VideoEncodingMessage> videoDequeuer, 
			IMessageQueuer<AudioEncodingMessage> audioDequeuer, 
			IBlobStorageClient blobStorageClient, 
			ILocalStorageClient localStorageClient, 
			IPublishOnlyServiceBus publishOnlyServiceBus, 
			ITransactionLogger transactionLogger, 
			IVideoEncoder videoEncoder, 
			IAudioEncoder audioEncoder, 
			IMediaInfoAnalyzer mediaInfoAnalyzer, 
			IFinalErrorNotifier<IFinalEncodingError> finalErrorNotifier, 
			IRetryLogger retryLogger, 
			IWarningDispatcher warningDispatcher)
		{
			this._videoDequeuer = videoDequeuer;
			this._audioDequeuer = audioDequeuer;
			this._blobStorageClient = blobStorageClient;
			this._localStorageClient = localStorageClient;
			this._publishOnlyServiceBus = publishOnlyServiceBus;
			this._transactionLogger = transactionLogger;
			this._videoEncoder = videoEncoder;
			this._audioEncoder = audioEncoder;
			this._retryLogger = retryLogger;
			this._warningDispatcher = warningDispatcher;
			this._mediaInfoAnalyzer = mediaInfoAnalyzer;
			this._finalErrorNotifier = finalErrorNotifier;

			// The processors receive this same dispatcher instance, which is how their validation
			// warnings reach WarningMessagesHandler.
			warningDispatcher.OnWarningMessage += this.WarningMessagesHandler;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Writes a dispatcher warning to the log of the job whose id was last set, formatted as
		/// the sender, a dash and the message. Warnings that arrive before any job are dropped.
		/// </summary>
		private void WarningMessagesHandler(object sender, IWarningMessageEventArgs e)
		{
			if (this._currentTransactionId == Guid.Empty)
			{
				return;
			}

			this._transactionLogger.Warn(this._currentTransactionId, "{0} - {1}".FormatWith(sender, e.Message));
		}

		private void InitGlobalTransactionId(IHaveBasicJobProperties message)
		{
			this._currentTransactionId = message.JobId;
		}

		/// <summary>
		/// Returns the video result when it is true and the audio result otherwise. The audio queue
		/// is read only when the video call returns false, so while video work keeps arriving,
		/// audio jobs wait.
		/// </summary>
		public async Task<bool> StartNewWorkIfThereIsAny(CancellationToken token)
		{
			var didEncoding = await this.StartNewVideoEncodingIfThereIsAny(token);
			if (didEncoding)
			{
				return true;
			}

			return await this.StartNewAudioEncodingIfThereIsAny(token);
		}

		private Task<bool> StartNewVideoEncodingIfThereIsAny(CancellationToken cancellationToken)
		{
			Func<VideoEncodingMessage, ProcessingToken, Task> execute =
				async (message, token) =>
					{
						// Set before encoding, so that warnings raised while this job is validated
						// are logged under its id.
						this.InitGlobalTransactionId(message);

						var encodedFiles =
							await
							ExecuteAndRetryAsync(
								() =>
								VideoEncodingProcessor.Encode(
									message, 
									this._blobStorageClient, 
									this._localStorageClient, 
									this._videoEncoder, 
									this._mediaInfoAnalyzer, 
									this._transactionLogger,
									token, 
									this._retryLogger, 
									this._warningDispatcher), 
								MaxRetries, 
								this._retryLogger, 
								"Encode Video File");

						// Reached only after the encode, retries included, has returned. An
						// exception leaves execute before any event is published. The video event
						// also carries the message's EncodingId.
						this._publishOnlyServiceBus.Publish<IVideoStreamsEncoded>(
							evt =>
								{
									evt.SetBasicJobProperties(message);
									evt.EncodingId = message.EncodingId;
									evt.EncodedFiles = encodedFiles;
									this._transactionLogger.Trace(message, this._eventTextFormatter.Format(evt));
								});
					};

			return this.StartWorkIfThereIsAnyMessage<VideoEncodingMessage, IFinalEncodingError>(
				this._videoDequeuer, 
				execute, 
				this._transactionLogger, 
				this._publishOnlyServiceBus, 
				this._finalErrorNotifier, 
				cancellationToken);
		}

		private Task<bool> StartNewAudioEncodingIfThereIsAny(CancellationToken cancellationToken)
		{
			Func<AudioEncodingMessage, ProcessingToken, Task> execute =
				async (message, token) =>
					{
						this.InitGlobalTransactionId(message);

						var encodedFiles =
							await
							ExecuteAndRetryAsync(
								() =>
								AudioEncodingProcessor.Encode(
									message, 
									this._blobStorageClient,
									this._localStorageClient, 
									this._audioEncoder, 
									this._mediaInfoAnalyzer, 
									this._transactionLogger,
									token, 
									this._retryLogger, 
									this._warningDispatcher), 
								MaxRetries, 
								this._retryLogger, 
								"Encode Audio Files");

						// The audio event carries the language-tagged files from
						// AudioEncodingProcessor and, unlike the video event, no EncodingId.
						this._publishOnlyServiceBus.Publish<IAudioStreamsEncoded>(
							evt =>
								{
									evt.SetBasicJobProperties(message);
									evt.EncodedFiles = encodedFiles;
									this._transactionLogger.Trace(message, this._eventTextFormatter.Format(evt));
								});
					};

			return this.StartWorkIfThereIsAnyMessage<AudioEncodingMessage, IFinalEncodingError>(
				this._audioDequeuer, 
				execute, 
				this._transactionLogger, 
				this._publishOnlyServiceBus, 
				this._finalErrorNotifier, 
				cancellationToken);
		}

		public void Dispose()
		{
			// Without this unsubscription, the dispatcher would keep calling into the worker after
			// it is disposed.
			this._warningDispatcher.OnWarningMessage -= this.WarningMessagesHandler;
			this._publishOnlyServiceBus?.Dispose();
		}

		#endregion
	}
}
