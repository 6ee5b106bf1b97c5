/*
 * An NServiceBus saga, correlated by job id, that drives one content job through acquisition,
 * pre-processing, parallel video and audio encoding, packaging and publishing, and then
 * completion. SubmitJob starts it: it stores the job settings in saga data, checks that the source
 * and target locations can be reached, queues an acquisition message and publishes IJobCreated.
 * Pre-processed content starts up to three video encoding jobs plus one audio encoding job. Each
 * encoded result updates the done flags, and the result that completes the set queues the
 * packaging and publishing message. IContentPublished raises IJobSuccess; that event, like
 * IFinalError, completes the saga, which deletes every tracked blob. Events the saga handles or
 * raises are also forwarded to the job's configured external message publishers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NServiceBus;
using NServiceBus.Saga;
using Alsavex.Core.Encryption;
using Alsavex.Core.Extensions;
using Alsavex.Core.FileStorage;
using Alsavex.Core.Logging;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.MessagePublishing;
using Alsavex.Core.Numbers;
using Alsavex.Core.Processing;
using Alsavex.Core.Queue;
using Alsavex.Core.Text;
using Alsavex.Core.Validation;
using Alsavex.Messages;
using Alsavex.Messages.Commands;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;
using Alsavex.Messages.Queue;

namespace Alsavex.JobsWorkerRole
{
    /// <summary>
    /// One saga instance exists per JobId, from SubmitJob until MarkAsComplete. The public
    /// properties below are dependencies that must be assigned before any handler runs, because the
    /// handlers use them without null checks.
    /// </summary>
    internal class JobsSaga : Saga<JobsSaga.BasicJobSagaData>,
        IHandleMessages<IContentAcquired>,
        IHandleMessages<IContentMapped>,
        IHandleMessages<IVideoEncodingStarted>,
        IHandleMessages<IAudioEncodingStarted>,
        IHandleMessages<IEncodingProgress>,
        IHandleMessages<IContentProtected>,
        IHandleMessages<IContentPackaged>,
        IAmStartedByMessages<SubmitJob>, IHandleMessages<SubmitJob>,
        IHandleMessages<IVideoStreamsEncoded>,
        IHandleMessages<IAudioStreamsEncoded>,
        IHandleMessages<IContentPreProcessed>,
        IHandleMessages<IContentPublished>,
        IHandleMessages<IFinalError>,
        IHandleMessages<IJobSuccess>
    {
        private static readonly NServiceBus.Logging.ILog Logger = NServiceBus.Logging.LogManager.GetLogger(typeof(JobsSaga));
        /// <summary>
        /// Turns the IJobCreated event into text for the transaction log trace written in
        /// Handle(SubmitJob).
        /// </summary>
        private readonly TextMessagePublishingFormatter _eventFormatter = new TextMessagePublishingFormatter();

        public ITransactionLogger TransactionLogger { get; set; }
        public RijndaelStringEncryptionService EncryptionService { get; set; }
        public IFileStorageFactory FileStorageFactory { get; set; }
        public IBlobStorageClient BlobStorageClient { get; set; }
        public IMessageQueuer<AcquisitionMessage> AcquisitionMessageQueuer { get; set; }
        public IMessageQueuer<VideoEncodingMessage> VideoEncodingMessageQueuer { get; set; }
        public IMessageQueuer<AudioEncodingMessage> AudioEncodingMessageQueuer { get; set; }
        public IMessageQueuer<PackagingPublishingMessage> PackagingPublishingMessageQueuer { get; set; }
        public IVideoRepresentations VideoRepresentations { get; set; }
        public IMessagePublisher MessagePublisher { get; set; }


        /// <summary>
        /// The stage events from here to IContentPackaged change no saga state; each handler only
        /// relays its event to the job's external publishers.
        /// </summary>
        public void Handle(IContentAcquired message)
        {
            PublishMessage(message);
        }

        public void Handle(IContentMapped message)
        {
            PublishMessage(message);
        }

        public void Handle(IVideoEncodingStarted message)
        {
            PublishMessage(message);
        }

        public void Handle(IAudioEncodingStarted message)
        {
            PublishMessage(message);
        }

        public void Handle(IEncodingProgress message)
        {
            PublishMessage(message);
        }

        public void Handle(IContentProtected message)
        {
            PublishMessage(message);
        }

        public void Handle(IContentPackaged message)
        {
            PublishMessage(message);
        }

        /// <summary>
        /// Publishing errors are caught, traced against the job's transaction and logged rather
        /// than rethrown, so a failing external endpoint does not fail the handler that called this
        /// method.
        /// </summary>
        private void PublishMessage(IEvent message)
        {
            // MessagePublishers comes straight from the submitted job and is not defaulted, so a
            // job submitted without a list is treated like one with an empty list.
            if (this.Data.MessagePublishers?.Any() != true)
            {
                Logger.DebugFormat("The message was not sent to any publisher as there was no message publishing endpoint configured.");
                return;
            }

            try
            {
                // Publish returns text naming the publisher types it used, and that text is
                // written to the log.
                var messagePublisherTypesText = this.MessagePublisher.Publish(message, this.Data.MessagePublishers);
                Logger.Info($"Message of type \"{message.GetType().Name}\" was successfully sent to the defined message publishing endpoint(s): {messagePublisherTypesText}");
            }
            catch (Exception ex)
            {
                TransactionLogger.Trace(message, ex.ToExceptionString());
                Logger.ErrorFormat("Could not publish the message of type {0}: {1}", message.GetType().FullName, ex.Message);
            }
        }

        /// <summary>
        /// SubmitJob and every IEvent are matched to a saga through their JobId, which must equal
        /// the unique JobId in the saga data.
        /// </summary>
        protected override void ConfigureHowToFindSaga(SagaPropertyMapper<BasicJobSagaData> mapper)
        {
            mapper.ConfigureMapping<SubmitJob>(m => m.JobId).ToSaga(s => s.JobId);
            mapper.ConfigureMapping<IEvent>(m => m.JobId).ToSaga(s => s.JobId);
        }

        /// <summary>
        /// The transaction begins first so that a rejected job can still be logged against it. Saga
        /// data is filled before PreValidate, so even a job that fails validation has its settings
        /// stored.
        /// </summary>
        public void Handle(SubmitJob message)
        {
            Logger.InfoFormat("Handle(SubmitJob message) {0}", message.ToBasicString());
            TransactionLogger.BeginTransaction(message);

            Data.SetBasicJobProperties(message);
            
            Data.ContentAcquisition = message.ContentAcquisition;
            Data.ContentProcessing = message.ContentProcessing;
            Data.ContentPublishing = message.ContentPublishing;
            Data.MessagePublishers = message.MessagePublishers;
            // This list starts empty here. Later handlers append every intermediate blob to it,
            // and Cleanup deletes everything in it when the saga completes.
            Data.CleanupData = new List<BlobFileLocation>();

            // On failure PreValidate has already published IFinalJobsError, so nothing is queued
            // and IJobCreated is not raised.
            if (!PreValidate(message)) return;

            var acquisition = new AcquisitionMessage();
            acquisition.SetBasicJobProperties(message);
            acquisition.ContentLocation = message.ContentAcquisition;
            acquisition.ContentPreProcessing = message.ContentPreProcessing;

            AcquisitionMessageQueuer.AddMessage(acquisition, ProcessingToken.None).Await();


            Bus.Publish<IJobCreated>(evt =>
            {
                evt.SetBasicJobProperties(message);
                // Each publisher type name is its settings class name with every "Settings"
                // removed, so a type named QueueSettings is reported as "Queue". The list is null
                // when the job has no publishers.
                evt.MessagePublisherTypes = message.MessagePublishers?.Any() == true
                    ? message.MessagePublishers
                        .Select(publisherSettings => publisherSettings.GetType().Name.Replace("Settings", string.Empty))
                        .ToList()
                    : null;
                evt.ContentAcquisitionProvider = message.ContentAcquisition.Provider;
                evt.ContentAcquisitionUriPath = message.ContentAcquisition.UriPath;
                // As for the download, the content counts as encrypted only with both key and IV.
                evt.ContentMarkedAsEncrypted = !string.IsNullOrEmpty(message.ContentAcquisition.Base64AesKey) && !string.IsNullOrEmpty(message.ContentAcquisition.Base64AesIv);
                evt.ContentPreProcessing = message.ContentPreProcessing;
                evt.ContentProcessing = new DrmContentProcessingSettings(message.ContentProcessing);
                evt.ContentPublishingProvider = message.ContentPublishing.Provider;
                evt.ContentPublishingUriPath = message.ContentPublishing.UriPath;

                // IJobCreated is relayed to the external publishers and traced inside the publish
                // callback, where the event's fields are set.
                PublishMessage(evt);
                TransactionLogger.Trace(message, _eventFormatter.Format(evt));
            });
        }

        /// <summary>
        /// The stream info kept here is used later to build the packaging message. All
        /// pre-processed blobs are registered for cleanup before encoding starts.
        /// StartVideoEncodings must run before any IVideoStreamsEncoded arrives, because it creates
        /// the done map and file list that handler writes to.
        /// </summary>
        public void Handle(IContentPreProcessed message)
        {
            Logger.InfoFormat("Handle(IContentPreProcessed message) {0} video: '{1}' audios: {2} subtitles: {3}",
                message.ToBasicString(),
                message.VideoStream.ToFullString(),
                message.AudioStreams.Count,
                message.SubtitleStreams.Count);

            // Subtitle streams are not encoded; they are kept so they can be passed straight to
            // packaging.
            Data.ProcessedSubtitleStreams = message.SubtitleStreams;
            Data.SourceVideoStreamInfo = message.VideoStream.StreamInfo;
            Data.SourceAudioStreamInfos = message.AudioStreams.Select(audioStream => audioStream.StreamInfo).ToList();

            Data.CleanupData.Add(message.VideoStream.Blob);
            Data.CleanupData.AddRange(message.AudioStreams.Select(audioStream => audioStream.Blob));
            Data.CleanupData.AddRange(message.SubtitleStreams.Select(subtitleStream => subtitleStream.Blob));

            PublishMessage(message);

            StartVideoEncodings(message);
            StartAudioEncodings(message);

            // The initial progress event reports 0 percent in the Queued state. Later events come
            // from the encoding results.
            Bus.Publish<IEncodingProgress>(evt =>
            {
                evt.SetBasicJobProperties(message);
                evt.Progress = 0;
                evt.EncodingState = EncodingState.Queued;
            });
        }

        /// <summary>
        /// The configured representations are filtered against the source stream and aspect ratio,
        /// then sorted by TimeFactor into Math.Min(3, count) buckets. Five representations give
        /// three buckets and so three encoding messages; two representations give two. Each message
        /// gets a new EncodingId, which is recorded as not done.
        /// </summary>
        private void StartVideoEncodings(IContentPreProcessed message)
        {
            var representations = VideoRepresentations.Filter(Data.ContentProcessing.VideoRepresentations, message.VideoStream.StreamInfo, Data.ContentProcessing.VideoAspectRatio).ToList();
            var buckets = representations.SortIntoBuckets(Math.Min(3, representations.Count), (representation) => representation.TimeFactor);

            // The done map and the encoded file list are created fresh here. If there are no
            // buckets the map stays empty, and the completion check then waits on audio alone.
            Data.VideoEncodingsDone = new Dictionary<Guid, bool>(buckets.Count);
            Data.EncodedVideoFiles = new List<BlobFileLocation>();

            foreach (var bucket in buckets)
            {
                var videoEncoding = new VideoEncodingMessage();
                videoEncoding.SetBasicJobProperties(message);
                videoEncoding.EncodingId = Guid.NewGuid();
                videoEncoding.SourceFile = message.VideoStream.Blob;
                videoEncoding.SourceInfo = message.VideoStream.StreamInfo;
                // All buckets write to the job's encoded-video folder, under the tenant and the
                // job id.
                videoEncoding.TargetLocation = new BlobLocation(message.TenantId, message.JobId.ToString(), Const.BlobEncodedVideoFolder);
                videoEncoding.TargetRepresentations = bucket;
                videoEncoding.EncodingSettings = new VideoEncodingSettings
                {
                    Format = Data.ContentProcessing.VideoFormat,
                    OptimizeFor = Data.ContentProcessing.OptimizeFor
                };

                VideoEncodingMessageQueuer.AddMessage(videoEncoding, ProcessingToken.None).Await();

                Data.VideoEncodingsDone.Add(videoEncoding.EncodingId, false);
            }


            Bus.Publish<IVideoEncodingStarted>(evt =>
            {
                evt.SetBasicJobProperties(message);
                // The bitrate list covers every filtered representation, not one bucket, while
                // SeparateJobs reports how many encoding messages were queued.
                evt.VideoEncodingBitrates = representations.Select((representation, i) => representation.BitrateInKbps).ToList();
                evt.SeparateJobs = buckets.Count;
            });

        }

        /// <summary>
        /// A single audio message carries all audio streams. Each target is in the job's
        /// encoded-audio folder and is named from the source file name with
        /// ChangeFileExtension(".mp4"). The video duration is passed along as the reference
        /// duration.
        /// </summary>
        private void StartAudioEncodings(IContentPreProcessed message)
        {
            var audioEncoding = new AudioEncodingMessage();
            audioEncoding.SetBasicJobProperties(message);
            audioEncoding.ReferenceVideoDuration = message.VideoStream.StreamInfo.Duration;

            audioEncoding.Streams = message.AudioStreams.Select(audio => new AudioStream
            {
                SourceFile = audio.Blob,
                TargetFile = new BlobFileLocation(message.TenantId, audio.Blob.FileName.ChangeFileExtension(".mp4"), message.JobId.ToString(), Const.BlobEncodedAudioFolder),
                Info = audio.StreamInfo
            }).ToList();

            AudioEncodingMessageQueuer.AddMessage(audioEncoding, ProcessingToken.None).Await();

            Bus.Publish<IAudioEncodingStarted>(evt =>
            {
                evt.SetBasicJobProperties(message);
                evt.Languages = message.AudioStreams.Select(stream => stream.StreamInfo.Language).ToList();
            });
        }

        /// <summary>
        /// Marks the bucket with this EncodingId as done; the indexer adds the id if it is not
        /// already a key in the map. The progress is the integer share of finished buckets: with 3
        /// buckets, one done gives 1*100/3 = 33 and two give 66. When the last bucket finishes no
        /// intermediate event is sent, and the 100 percent event comes from the completion check.
        /// </summary>
        public void Handle(IVideoStreamsEncoded message)
        {
            Data.EncodedVideoFiles.AddRange(message.EncodedFiles);
            Data.CleanupData.AddRange(message.EncodedFiles);
            Data.VideoEncodingsDone[message.EncodingId] = true;

            var finished = Data.VideoEncodingsDone.Count(pair => pair.Value == true);
            if (finished < Data.VideoEncodingsDone.Count)
            {
                Bus.Publish<IEncodingProgress>(evt =>
                {
                    evt.SetBasicJobProperties(message);
                    evt.Progress = (ushort)(finished * 100 / Data.VideoEncodingsDone.Count);
                    evt.EncodingState = EncodingState.Processing;
                });
            }

            PublishMessage(message);
            SendPackagingAndPublishingMessageIfAllEncodingsAreDone(message);
        }

        public void Handle(IAudioStreamsEncoded message)
        {
            // Audio has one queued message, so a single flag tracks it. The encoded file list
            // replaces any earlier value instead of being appended to it.
            Data.IsAudioEncodingDone = true;
            Data.EncodedAudioFiles = message.EncodedFiles;
            Data.CleanupData.AddRange(message.EncodedFiles.Select(file => file.BlobFile));

            PublishMessage(message);
            SendPackagingAndPublishingMessageIfAllEncodingsAreDone(message);
        }

        /// <summary>
        /// This runs after every video and audio result and continues only when all video buckets
        /// and the audio job are done. Whichever result arrives last sends the Finished progress
        /// event and queues packaging.
        /// </summary>
        private void SendPackagingAndPublishingMessageIfAllEncodingsAreDone(IHaveBasicJobProperties message)
        {
            if (Data.VideoEncodingsDone.Any(encoding => encoding.Value == false)) return;
            if (!Data.IsAudioEncodingDone) return;

            Bus.Publish<IEncodingProgress>(evt =>
            {
                evt.SetBasicJobProperties(message);
                evt.Progress = 100;
                evt.EncodingState = EncodingState.Finished;
            });

            var publishing = new PackagingPublishingMessage();
            publishing.SetBasicJobProperties(message);
            publishing.PublishSettings = Data.ContentPublishing;
            // The content key and key id from the processing settings are passed to the packaging
            // stage.
            publishing.Base64ContentKey = Data.ContentProcessing.Base64ContentKey;
            publishing.KeyId = Data.ContentProcessing.KeyId;
            publishing.VideoFiles = Data.EncodedVideoFiles;
            publishing.AudioFiles = Data.EncodedAudioFiles;
            // Subtitles go to packaging from their pre-processed blobs, wrapped as EncodedFile
            // with their language.
            publishing.SubtitleFiles = Data.ProcessedSubtitleStreams.Select(subtitleStream => new EncodedFile{ BlobFile = subtitleStream.Blob, Language = subtitleStream.StreamInfo.Language }).ToList();
            publishing.SourceVideoStreamInfo = Data.SourceVideoStreamInfo;
            publishing.SourceAudioStreamInfos = Data.SourceAudioStreamInfos;

            PackagingPublishingMessageQueuer.AddMessage(publishing, ProcessingToken.None).Await();
        }


        /// <summary>
        /// The saga does not complete here. It raises IJobSuccess, which is an IEvent with the same
        /// JobId, so this saga handles it next and completes there.
        /// </summary>
        public void Handle(IContentPublished message)
        {
            Logger.InfoFormat("Handle(IContentPublished message) {0} provider: '{1}' uri path: '{2}'",
                message.ToBasicString(), message.Provider, message.RelativePublishStoragePath);

            Bus.Publish<IJobSuccess>(evt =>
            {
                evt.SetBasicJobProperties(message);
                evt.RelativePublishStoragePath = message.RelativePublishStoragePath;
                evt.ManifestFileName = message.ManifestFileName;
            });

            PublishMessage(message);            
        }

        /// <summary>
        /// Completion runs Cleanup before the transaction is marked as a success.
        /// </summary>
        public void Handle(IJobSuccess message)
        {
            Logger.InfoFormat("Handle(IJobSuccess message) {0} publish location: '{1}' manifest: '{2}'",
                message.ToBasicString(), message.RelativePublishStoragePath, message.ManifestFileName);

            PublishMessage(message);
            MarkAsComplete();
            TransactionLogger.FinishWithSuccess(message);
        }

        public void Handle(IFinalError message)
        {
            // The notification carries only the public error text, never the internal exception
            // message, and replaces the message body with a fixed note. A failure without a public
            // text is reported with a generic one.
            var finalError = new FinalError
            {
                ExceptionMessage = message.PublicMessage ?? "An unknown error occurred.",
                ErrorCode = message.ErrorCode,
                MessageBody = "Not included for security reasons. Administrators can view the full message in the audit log."
            };
            finalError.SetBasicJobProperties(message);
            PublishMessage(finalError);
            // Completing the saga also deletes the tracked blobs through the MarkAsComplete
            // override.
            MarkAsComplete();
        }

        /// <summary>
        /// Cleanup runs before the base completion, so an exception thrown during cleanup stops the
        /// saga from being marked complete.
        /// </summary>
        protected override void MarkAsComplete()
        {
            Cleanup();

            base.MarkAsComplete();
        }

        /// <summary>
        /// The source location must reach its target (validateTargetExists true), while the
        /// publishing location is only checked for connectivity. AssertLocationConnectionWorks
        /// turns every error into NoRetriesException, so this catch covers any validation failure.
        /// The failure is logged as fatal, the transaction is finished as failed, and
        /// IFinalJobsError carries both the raw and the public message.
        /// </summary>
        private bool PreValidate(SubmitJob message)
        {
            try
            {
                AssertLocationConnectionWorks(message.ContentAcquisition, validateTargetExists: true);
                AssertLocationConnectionWorks(message.ContentPublishing, validateTargetExists: false);
                return true;
            }
            catch (NoRetriesException ex)
            {
                TransactionLogger.Fatal(message, ex.Message, ex);
                TransactionLogger.FinishWithFailure(message);
                Bus.Publish<IFinalJobsError>(evt =>
                {
                    evt.SetBasicJobProperties(message);
                    evt.ExceptionMessage = ex.Message;
                    evt.PublicMessage = ex.GetPublicMessage();
                });
                return false;
            }
        }

        /// <summary>
        /// URI parsing is inside the try, so a malformed UriPath also becomes NoRetriesException.
        /// The composed message names the location and adds the exception text only when the error
        /// is an IOException. It is passed together with the original exception message and the
        /// inner exception.
        /// </summary>
        private void AssertLocationConnectionWorks(ContentLocationSettings location, bool validateTargetExists)
        {
            try
            {
                var url = new Uri(location.UriPath);

                using (var filesClient = FileStorageFactory.GetExternalFilesClient(location.Provider, location.CredentialsName, location.CredentialsSecret, url))
                {
                    filesClient.ValidateConnectivityAndDownloadability(validateTargetExists);
                }
            }
            catch (Exception ex)
            {
                var message = $"Pre-validation failed. Could not connect to location \"{location.UriPath}\".";
                if (ex is System.IO.IOException) message += $" {ex.Message}";
                throw new NoRetriesException(ex.Message, message, ex);
            }
        }

        /// <summary>
        /// Every blob in CleanupData is deleted first. When the processing settings ask for it,
        /// files in the source directory are then deleted too, using the acquisition URI's
        /// unescaped absolute path, so "/in/my%20show" becomes "/in/my show". The extensions ".txt"
        /// and ".log" are passed to that call.
        /// </summary>
        private void Cleanup()
        {
            foreach (var blobToDelete in Data.CleanupData)
            {
                BlobStorageClient.Delete(blobToDelete);
            }

            if (Data.ContentProcessing.DeleteFilesFromSourceWhenDone)
            {
                var acquisitionInfo = Data.ContentAcquisition;
                var url = new Uri(acquisitionInfo.UriPath);

                using (var filesClient = FileStorageFactory.GetExternalFilesClient(acquisitionInfo.Provider, acquisitionInfo.CredentialsName, acquisitionInfo.CredentialsSecret, url))
                {
                    filesClient.DeleteFilesInDirectory(Uri.UnescapeDataString(url.AbsolutePath), new[] { ".txt", ".log" });
                }
            }
        }
        

        /// <summary>
        /// Saga state kept between messages. JobId is marked unique and is the correlation key, so
        /// only one saga can exist per job.
        /// </summary>
        internal class BasicJobSagaData : ContainSagaData, IHaveBasicJobProperties
        {
            [Unique]
            public Guid JobId { get; set; }
            public string TenantId { get; set; }
            public string ExternalId { get; set; }
            public string ExternalType { get; set; }
            public string ExternalProvider { get; set; }

            public ContentLocationSettings ContentAcquisition { get; set; }
            public ContentProcessingSettings ContentProcessing { get; set; }
            public ContentLocationSettings ContentPublishing { get; set; }

            public List<BlobStream<SubtitleStreamInfo>> ProcessedSubtitleStreams { get; set; }
            public VideoStreamInfo SourceVideoStreamInfo { get; set; }
            public List<AudioStreamInfo> SourceAudioStreamInfos { get; set; }
            /// <summary>
            /// Maps each video encoding message's EncodingId to whether its result has arrived.
            /// </summary>
            public Dictionary<Guid, bool> VideoEncodingsDone { get; set; }
            public List<BlobFileLocation> EncodedVideoFiles { get; set; }
            public bool IsAudioEncodingDone { get; set; }
            public List<EncodedFile> EncodedAudioFiles { get; set; }
            /// <summary>
            /// Blob locations deleted when the saga completes: pre-processed streams plus encoded
            /// video and audio files.
            /// </summary>
            public List<BlobFileLocation> CleanupData { get; set; }
            public List<IMessagePublisherSettings> MessagePublishers { get; set; }
        }


        /// <summary>
        /// The concrete type forwarded when a job fails. Handle(IFinalError) puts the public text
        /// into ExceptionMessage and leaves PublicMessage and StackTrace unset.
        /// </summary>
        private class FinalError : IFinalError
        {
            public Guid JobId { get; set; }
            public string TenantId { get; set; }
            public string ExternalId { get; set; }
            public string ExternalType { get; set; }
            public string ExternalProvider { get; set; }

            public string ExceptionMessage { get; set; }
            public string PublicMessage { get; set; }
            public int ErrorCode { get; set; }
            public string StackTrace { get; set; }
            public string MessageBody { get; set; }
        }
    }
}
