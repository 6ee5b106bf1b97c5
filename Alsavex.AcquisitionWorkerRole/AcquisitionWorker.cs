/*
 * Runs one content acquisition job taken from a queue of acquisition messages. For each message it
 * downloads the content files into a local per-job folder and publishes IContentAcquired. It then
 * maps and extracts the media streams, publishing IContentMapped along the way, and uploads the
 * prepared stream files to blob storage before publishing IContentPreProcessed. Each of the three
 * steps is wrapped in the base class's retry helpers, and the local input and extracted folders
 * are removed in a finally block once the handler ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alsavex.Core;
using Alsavex.Core.Extensions;
using Alsavex.Core.FileStorage;
using Alsavex.Core.Logging;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.MessagePublishing;
using Alsavex.Core.NServiceBus;
using Alsavex.Core.Processing;
using Alsavex.Core.Queue;
using Alsavex.Core.Worker;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;
using Alsavex.Messages.Queue;
using Alsavex.WorkerRole;

namespace Alsavex.AcquisitionWorkerRole
	{
	/// <summary>
	/// Worker whose queue handling comes from QueueBasedWorker; this class supplies the per-message
	/// handler plus the download, prepare and upload steps that share the local storage client and
	/// the message's tenant and job IDs.
	/// </summary>
	internal class AcquisitionWorker : QueueBasedWorker, IWorker
		{
		private readonly IMessageQueuer<AcquisitionMessage> _messageDequeuer;
		private readonly IBlobStorageClient _blobStorageClient;
		private readonly ILocalStorageClient _localStorageClient;
		private readonly IPublishOnlyServiceBus _publishOnlyServiceBus;
		private readonly IFileStorageFactory _storageFactory;
		private readonly IStreamExtractor _streamExtractor;
		private readonly IMediaInfoAnalyzer _mediaInfoAnalyzer;
		private readonly ITextStreamEncoder _textStreamEncoder;
		private readonly ITransactionLogger _transactionLogger;
		private readonly IFinalErrorNotifier<IFinalContentAcquisitionError> _finalErrorNotifier;
		private readonly IRetryLogger _retryLogger;

		/// <summary>
		/// One formatter serves every published event, turning it into the text that is traced to
		/// the transaction log.
		/// </summary>
		private readonly TextMessagePublishingFormatter _eventMessageFormatter = new TextMessagePublishingFormatter();

		internal AcquisitionWorker(IMessageQueuer<AcquisitionMessage> messageDequeuer,
									IBlobStorageClient blobStorageClient,
									ILocalStorageClient localStorageClient,
									IPublishOnlyServiceBus publishOnlyServiceBus,
									IFileStorageFactory storageFactory,
									IStreamExtractor streamExtractor,
									IMediaInfoAnalyzer mediaInfoAnalyzer,
									ITextStreamEncoder textStreamEncoder,
									ITransactionLogger transactionLogger,
									IFinalErrorNotifier<IFinalContentAcquisitionError> finalErrorNotifier,
									IRetryLogger retryLogger)
			{
			_messageDequeuer = messageDequeuer;
			_blobStorageClient = blobStorageClient;
			_localStorageClient = localStorageClient;
			_publishOnlyServiceBus = publishOnlyServiceBus;
			_storageFactory = storageFactory;
			_streamExtractor = streamExtractor;
			_mediaInfoAnalyzer = mediaInfoAnalyzer;
			_textStreamEncoder = textStreamEncoder;
			_transactionLogger = transactionLogger;
			_finalErrorNotifier = finalErrorNotifier;
			_retryLogger = retryLogger;
			}

		/// <summary>
		/// Hands the dequeuer and the handler below to StartWorkIfThereIsAnyMessage and returns
		/// whatever boolean that base method produces.
		/// </summary>
		public async Task<bool> StartNewWorkIfThereIsAny(CancellationToken cancellationToken)
			{
			return await StartWorkIfThereIsAnyMessage(_messageDequeuer,
														async (message, token) =>
															{
															try
																{
																// The downloaded list feeds both the acquired event,
																// which reports its count and total size, and the
																// prepare step.
																var downloadedFiles = ExecuteAndRetry(() => DownloadFiles(message, token), Step.DownloadFiles, _retryLogger, "Download Files");
																_publishOnlyServiceBus.Publish<IContentAcquired>(evt =>
																								{
																								evt.SetBasicJobProperties(message);
																								evt.FileCount = downloadedFiles.Count;
																								evt.TotalFilesSizeInBytes = _localStorageClient.CalculateTotalFilesSize(downloadedFiles);
																								_transactionLogger.Trace(message, _eventMessageFormatter.Format(evt));
																								});
														
																// Steps must run in this order: preparing reads the
																// downloaded files, and uploading reads the prepared
																// streams.
																var preparedFiles = ExecuteAndRetry(() => PrepareFiles(message, downloadedFiles, token), Step.PrepareFiles, _retryLogger, "Prepare Files");
																var uploadedFiles = await ExecuteAndRetryAsync(() => UploadFilesToBlob(message, preparedFiles, token, _retryLogger), Step.StoreFiles, _retryLogger, "Store Files");

																_publishOnlyServiceBus.Publish<IContentPreProcessed>(evt =>
																								{
																								evt.SetBasicJobProperties(message);
																								evt.VideoStream = uploadedFiles.VideoStream;
																								evt.AudioStreams = uploadedFiles.AudioStreams;
																								evt.SubtitleStreams = uploadedFiles.SubtitleStreams;
																								// Languages are projected from the uploaded streams,
																								// so they keep the same order as AudioStreams and
																								// SubtitleStreams.
																								evt.AudioLanguages = uploadedFiles.AudioStreams?.Select(audio => audio.StreamInfo.Language).ToList();
																								evt.SubtitleLanguages = uploadedFiles.SubtitleStreams?.Select(subtitle => subtitle.StreamInfo.Language).ToList();
																								_transactionLogger.Trace(message, _eventMessageFormatter.Format(evt));
																								});
																}
															finally
																{
																// Folder paths are recomputed from the message,
																// giving the same tenant and job folders that
																// DownloadFiles and PrepareFiles wrote to.
																var cleanupDirectories = new List<DirectoryInfo>
																							{
																							GetDownloadFolder(message),
																							GetExtractedStreamsFolder(message)
																							};
																// Runs also when a step or publish fails after the download, so the input and
																// extracted folders never stay on disk.
																Cleanup(cleanupDirectories, _localStorageClient, cancellationToken, _retryLogger);
																}
															},
														_transactionLogger,
														_publishOnlyServiceBus,
														_finalErrorNotifier,
														cancellationToken);			
			}

		/// <summary>
		/// A new FilesDownloader is built on each call and writes into the job's input folder; the
		/// returned list is the set of files the later steps work on.
		/// </summary>
		private List<FileInfo> DownloadFiles(AcquisitionMessage message, ProcessingToken token)
			{
			var targetFolder = GetDownloadFolder(message);
			var filesDownloader = new FilesDownloader(_storageFactory, _localStorageClient, _retryLogger);
			var downloadedFiles = filesDownloader.DownloadFiles(message.ContentLocation,
																targetFolder,
																(progress, fileName) =>
																	{
																	},
																token);
			return downloadedFiles;
			}

		/// <summary>
		/// Mapping happens first and its result is published before any extraction, so
		/// IContentMapped goes out even if ProcessFiles then fails; extracted streams are written
		/// to the job's extracted folder.
		/// </summary>
		private ProcessedContent PrepareFiles(AcquisitionMessage message, List<FileInfo> downloadedFiles, ProcessingToken token)
			{
			var preProcessor = new ContentPreProcessor(_localStorageClient, _streamExtractor, _retryLogger);
			var mappings = preProcessor.MapFiles(message.ContentPreProcessing,
												downloadedFiles,
												_mediaInfoAnalyzer,
												token);
			SendContentMappedEvent(message, mappings);

			var targetFolder = GetExtractedStreamsFolder(message);
			var preparedFiles = preProcessor.ProcessFiles(targetFolder, mappings, _textStreamEncoder, token);
			return preparedFiles;
			}

		private void SendContentMappedEvent(AcquisitionMessage message, MappingResult mappings)
			{
			// Keeps only the file name, not the directory, and turns the action into its string
			// form for the event.
			Func<Mapping, ContentMapping> map = mapping => new ContentMapping
															{
															FileName = Path.GetFileName(mapping.FilePath),
															Language = mapping.Language,
															StreamIndex = mapping.StreamIndex,
															Action = mapping.Action.ToString(),
															MediaType = mapping.MediaType,
															SelectedViaRegex = mapping.SelectedViaRegex
															};

			_publishOnlyServiceBus.Publish<IContentMapped>(evt =>
															{
															evt.SetBasicJobProperties(message);
															evt.VideoStreamMapping = map(mappings.VideoMapping);
															evt.AudioStreamMappings = mappings.AudioMappings.Select(map).ToList();
															evt.SubtitleStreamMappings = mappings.SubtitleMappings.Select(map).ToList();
			
															// These come from the pre-mapping result, while the
															// video, audio and subtitle fields above come from
															// the final selection.
															evt.AllFoundStreams = mappings.PreMappings.StreamMappings.Select(map).ToList();
															evt.FileMappingResults = mappings.PreMappings.FileMappings.Select(mapping => new Messages.Events.FileMapping
																													{
																													FileName = mapping.FileName,
																													FileSizeInBytes = mapping.FileSizeInBytes,
																													UsedVideoStream = mapping.UsedVideoStream,
																													UsedAudioStreams = mapping.UsedAudioStreams,
																													UsedSubtitleStreams = mapping.UsedSubtitleStreams
																													})
																													.ToList();
															_transactionLogger.Trace(message, _eventMessageFormatter.Format(evt));
															});
			}

		/// <summary>
		/// Blobs go under the tenant with the path segments job ID and the prepared folder
		/// constant; each file keeps its local name, so two prepared files with the same Name would
		/// target the same blob.
		/// </summary>
		private async Task<UploadedBlobFiles> UploadFilesToBlob(AcquisitionMessage message, ProcessedContent preparedFiles, ProcessingToken token, IRetryLogger retryLogger)
			{
			var targetLocation = new BlobLocation(message.TenantId, new[] { message.JobId.ToString(), Const.BlobPreparedFolder });

			// The read stream is opened inside the retried delegate, so each attempt uploads from
			// a fresh stream positioned at the start.
			var uploadAction = new Func<FileInfo, Task<BlobFileLocation>>(async fileInfo =>
												{
												return await Retry.ExecuteAsync(async () =>
																			{
																			var targetFile = new BlobFileLocation(targetLocation, fileInfo.Name);
																			using (var stream = _localStorageClient.GetReadStream(fileInfo))
																				{
																				return await _blobStorageClient.UploadFile(targetFile, stream, token);
																				}
																			},
																			logger: retryLogger.GetLogger());
												});

			// Uploads run one at a time: video first, then audio in list order, then subtitles. A
			// null preparedFiles.VideoStream throws here before anything is uploaded.
			var uploadedFiles = new UploadedBlobFiles
								{
								VideoStream = new BlobStream<VideoStreamInfo>
												{
												Blob = await uploadAction(preparedFiles.VideoStream.File),
												StreamInfo = preparedFiles.VideoStream.StreamInfo
												}
								};

			foreach (var audioStream in preparedFiles.AudioStreams)
				{
				uploadedFiles.AudioStreams.Add(new BlobStream<AudioStreamInfo>
												{
												Blob = await uploadAction(audioStream.File),
												StreamInfo = audioStream.StreamInfo
												});
				}

			foreach (var subtitleStream in preparedFiles.SubtitleStreams)
				{
				uploadedFiles.SubtitleStreams.Add(new BlobStream<SubtitleStreamInfo>
													{
													Blob = await uploadAction(subtitleStream.File),
													StreamInfo = subtitleStream.StreamInfo
													});
				}
			return uploadedFiles;
			}

		/// <summary>
		/// Both lists are get-only and start empty, so callers can Add to them and they are never
		/// null; VideoStream is filled by the initializer in UploadFilesToBlob.
		/// </summary>
		private class UploadedBlobFiles
			{
			internal BlobStream<VideoStreamInfo> VideoStream { get; set; }
			internal List<BlobStream<AudioStreamInfo>> AudioStreams { get; } = new List<BlobStream<AudioStreamInfo>>();
			internal List<BlobStream<SubtitleStreamInfo>> SubtitleStreams { get; } = new List<BlobStream<SubtitleStreamInfo>>();
			}

		/// <summary>
		/// Only the service bus is disposed; the other injected clients are left to whoever created
		/// them.
		/// </summary>
		public void Dispose()
			{
			_publishOnlyServiceBus?.Dispose();
			}

		/// <summary>
		/// Deletion is queued with Task.Run and not awaited, so the handler returns before folders
		/// are gone, and a failure that survives the retries stays inside the discarded task. The
		/// token only stops the work if it is cancelled before the task starts.
		/// </summary>
		protected static void Cleanup(List<DirectoryInfo> cleanupDirectories, ILocalStorageClient localStorageClient, CancellationToken cancellationToken, IRetryLogger retryLogger)
			{
			Task.Run(async () =>
					{
					foreach (var directory in cleanupDirectories)
						{
						Retry.Execute(() =>
										{
										// Existence is checked inside the retried action, so a
										// later attempt skips a folder that an earlier attempt
										// already removed, and a folder never created, as when the
										// download failed early, is skipped.
										if (directory.Exists)
											localStorageClient.Delete(directory);
										},
										logger: retryLogger.GetLogger());
						}
					},
					cancellationToken);
			}

		/// <summary>
		/// Same tenant and job always yield the same "input" folder, which lets the finally block
		/// find what DownloadFiles wrote.
		/// </summary>
		private DirectoryInfo GetDownloadFolder(AcquisitionMessage message)
			{
			return _localStorageClient.GetDirectoryInfo(message.TenantId, message.JobId, "input");
			}

		/// <summary>
		/// Per-job "extracted" folder that receives the streams written by ProcessFiles and is
		/// removed later by Cleanup.
		/// </summary>
		private DirectoryInfo GetExtractedStreamsFolder(AcquisitionMessage message)
			{
			return _localStorageClient.GetDirectoryInfo(message.TenantId, message.JobId, "extracted");
			}
		}
	}
