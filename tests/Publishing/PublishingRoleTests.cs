/*
 * Checks that the Jobs role delivers each job event to every configured publisher in that
 * publisher's format. StartJob creates the job's FTPS folder, submits a job with four publishers
 * and waits for JobCreated. The tests then publish worker events on the test bus in the saga's
 * order and call Delivered after each one to take the matching entries from the queues and the
 * topic. The FTPS side is checked through the server's root on disk: the log file, and the success
 * or error file written at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Alsavex.Core.Errors;
using Alsavex.Core.Extensions;
using Alsavex.Core.NServiceBus;
using Alsavex.Core.Validation;
using Alsavex.Infrastructure.Ftp;
using Alsavex.Messages;
using Alsavex.Messages.Commands;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;
using Alsavex.Messages.Queue;
using Alsavex.Tests.Infrastructure;
using Alsavex.Tests.Jobs;
using Xunit;

namespace Alsavex.Tests.Publishing
{
    /// <summary>
    /// Jobs run by the Jobs role whose message publishers name a storage queue (JSON), a Service Bus
    /// queue (text), a Service Bus topic (JSON) and an FTPS folder (JSON) on vsftpd from
    /// scripts/start-ftps; the workers' events come from the test bus.
    /// </summary>
    [Collection("Roles")]
    public class PublishingRoleTests : IClassFixture<JobsRoleFixture>
    {
        private readonly JobsRoleFixture _fixture;

        public PublishingRoleTests(JobsRoleFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Walks up from the base directory to the folder that holds Alsavex.sln, then returns the
        /// job's folder under the FTPS server's root, .run/ftps/root/events-{jobId}.
        /// </summary>
        private static string FtpFolder(SubmitJob job)
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "Alsavex.sln"))) root = root.Parent;
            return Path.Combine(root.FullName, ".run", "ftps", "root", "events-" + job.JobId);
        }

        /// <summary>
        /// Takes the event from the storage queue and the topic (JSON, found by the job id) and from
        /// the Service Bus queue (text, found by its type and start, as the text may not name the job).
        /// </summary>
        private static void Delivered(SubmitJob job, string name, string text, Action<JObject> assertJson = null)
        {
            // The JSON storage queue and the text Service Bus queue share one name, e.g.
            // "JobCreated" gives "jobcreatedqueue"; the JSON event is the entry that names the job
            // and has no OriginalMessageType.
            var jobId = job.JobId.ToString();
            var json = JObject.Parse(StorageQueues.Take(name.ToLowerInvariant() + "queue", m => m.Contains(jobId) && !m.Contains("OriginalMessageType")));
            Assert.Equal("external-1", (string)json["ExternalId"]);
            assertJson?.Invoke(json);
            // The topic entry wraps the event: its Properties name the original type and its Body
            // holds the event JSON as a string.
            var topic = JObject.Parse(StorageQueues.Take(name.ToLowerInvariant() + "topic", m => m.Contains(jobId)));
            Assert.Equal(name, (string)topic["Properties"]["OriginalMessageType"]);
            Assert.Equal(jobId, (string)JObject.Parse((string)topic["Body"])["JobId"]);
            // The text entry is a wrapper on the same queue, found by its type and a Body that
            // starts with the expected text.
            StorageQueues.Take(name.ToLowerInvariant() + "queue", m => m.Contains($"\"OriginalMessageType\":\"{name}\"") && ((string)JObject.Parse(m)["Body"]).StartsWith(text));
        }

        private SubmitJob StartJob()
        {
            // NewJob gives a job that reads from "source"; its publishers are replaced below.
            var job = JobsRoleTests.NewJob("source");
            var folder = "events-" + job.JobId;
            // The folder is created before the job is sent, so the FTPS publisher has a place to
            // write its files.
            using (var ftp = new FtpsClient(new Uri("ftps://127.0.0.1:9990/"), "alsavexftp", "alsavexftp"))
                ftp.CreateDirectory(folder);
            // The FTPS publisher comes first, so its file is written when the queues hold the event.
            job.MessagePublishers = new List<IMessagePublisherSettings>
            {
                new FtpMessagePublisherSettings
                {
                    // The log collects entries as events arrive; the success or error file is
                    // checked at the end of the tests.
                    UriPath = $"ftps://127.0.0.1:9990/{folder}/", CredentialsName = "alsavexftp", CredentialsSecret = "alsavexftp",
                    LogFileName = "messages.log", SuccessFileName = "finished.success", ErrorFileName = "finished.error", Format = MessagePublishingFormat.Json
                },
                new AzureStorageQueueMessagePublisherSettings { Connection = StorageQueues.Connection, Format = MessagePublishingFormat.Json },
                new AzureServiceBusQueueMessagePublisherSettings { Connection = StorageQueues.Connection, Format = MessagePublishingFormat.Text },
                new AzureServiceBusTopicsMessagePublisherSettings { Connection = StorageQueues.Connection, Format = MessagePublishingFormat.Json }
            };
            _fixture.Bus.Send(job);

            JobsRoleTests.TakeWork<AcquisitionMessage>(job.JobId);
            // JobCreated lists the publisher types in the order they are configured.
            Delivered(job, "JobCreated", $"A new encoding job with job ID '{job.JobId}', external ID 'external-1'", json => Assert.Equal(
                new[] { "FtpMessagePublisher", "AzureStorageQueueMessagePublisher", "AzureServiceBusQueueMessagePublisher", "AzureServiceBusTopicsMessagePublisher" },
                json["MessagePublisherTypes"].Values<string>()));
            // Only job creation is appended to the log, as its type, time and JSON.
            var log = File.ReadAllText(Path.Combine(FtpFolder(job), "messages.log"));
            Assert.StartsWith("JobCreated (", log);
            // The JSON starts at the first '{' in the log entry and carries the acquisition path
            // of the submitted job.
            Assert.Equal(job.ContentAcquisition.UriPath, (string)JObject.Parse(log.Substring(log.IndexOf('{')))["ContentAcquisitionUriPath"]);
            return job;
        }

        [Fact]
        public void EveryEventOfAJobReachesEachPublisherInItsFormat()
        {
            var job = StartJob();

            _fixture.Bus.Publish<IContentAcquired>(e => { e.SetBasicJobProperties(job); e.FileCount = 1; e.TotalFilesSizeInBytes = 2048; });
            // 2048 bytes are reported as "2 KB" in the text.
            Delivered(job, "ContentAcquired", "Finished downloading 1 files with total of 2 KB");

            var video = new ContentMapping { FileName = "clip.mp4", MediaType = MediaType.Video, Action = "Extract", SelectedViaRegex = true };
            _fixture.Bus.Publish<IContentMapped>(e =>
            {
                e.SetBasicJobProperties(job);
                e.VideoStreamMapping = video;
                e.AudioStreamMappings = new List<ContentMapping>();
                e.SubtitleStreamMappings = new List<ContentMapping>();
                e.AllFoundStreams = new List<ContentMapping> { video };
                e.FileMappingResults = new List<FileMapping> { new FileMapping { FileName = "clip.mp4", FileSizeInBytes = 2048, UsedVideoStream = true } };
            });
            Delivered(job, "ContentMapped", "Streams that were used are mapped:" + Environment.NewLine +
                "* Video stream to be extracted from file 'clip.mp4' at stream index 0. The stream was found via regular expression.",
                json => Assert.Null(json["VideoStreamMapping"]["Action"]));

            // After pre-processing, the saga reports both video bitrates, the one audio language,
            // and progress at 0%.
            JobsRoleTests.PublishPreProcessed(_fixture.Bus, job);
            Delivered(job, "ContentPreProcessed", "Finished pre processing content. Stored one video stream, 1 audio stream(s) with language(s) en and 0 subtitle stream(s)",
                json => Assert.Null(json["VideoStream"]));
            Delivered(job, "VideoEncodingStarted", "Encoding video for bitrate(s) 800Kbps, 2500Kbps");
            Delivered(job, "AudioEncodingStarted", "Encoding audio(s) for language(s) en");
            Delivered(job, "EncodingProgress", "Current encoding state is 'Queued' with progress of 0%.");

            // The saga queues two video encoding messages and one audio encoding message.
            var videos = new[] { JobsRoleTests.TakeWork<VideoEncodingMessage>(job.JobId), JobsRoleTests.TakeWork<VideoEncodingMessage>(job.JobId) };
            var audio = JobsRoleTests.TakeWork<AudioEncodingMessage>(job.JobId);
            foreach (var encoding in videos)
            {
                _fixture.Bus.Publish<IVideoStreamsEncoded>(e =>
                {
                    e.SetBasicJobProperties(job);
                    e.EncodingId = encoding.EncodingId;
                    // Each encoded file is named after its representation's bitrate, e.g.
                    // video-800.mp4, to match the "video-" prefix expected in the text.
                    e.EncodedFiles = encoding.TargetRepresentations.Select(r => new BlobFileLocation(encoding.TargetLocation, $"video-{r.BitrateInKbps}.mp4")).ToList();
                });
                // Progress reaches 50% after the first of the two video results; after the second,
                // only the encoded event is checked.
                if (encoding == videos[0])
                    Delivered(job, "EncodingProgress", "Current encoding state is 'Processing' with progress of 50%.");
                Delivered(job, "VideoStreamsEncoded", "Encoded video stream(s) video-");
            }
            _fixture.Bus.Publish<IAudioStreamsEncoded>(e =>
            {
                e.SetBasicJobProperties(job);
                e.EncodedFiles = new List<EncodedFile> { new EncodedFile { BlobFile = audio.Streams.Single().TargetFile, Language = "en" } };
            });
            Delivered(job, "AudioStreamsEncoded", "Encoded audio stream(s) audio-en.mp4 (en).");
            // After the audio result, progress is Finished at 100% and the saga queues the
            // packaging message.
            Delivered(job, "EncodingProgress", "Current encoding state is 'Finished' with progress of 100%.");
            JobsRoleTests.TakeWork<PackagingPublishingMessage>(job.JobId);

            // From here on, the test publishes the packaging role's events itself.
            var keyId = Guid.NewGuid();
            _fixture.Bus.Publish<IContentProtected>(e => { e.SetBasicJobProperties(job); e.KeyId = keyId; });
            Delivered(job, "ContentProtected", $"Protected the video files with the content key associated with key id \"{keyId}\".");
            _fixture.Bus.Publish<IContentPackaged>(e => { e.SetBasicJobProperties(job); e.ManifestFileName = "manifest.mpd"; e.FileCount = 7; });
            Delivered(job, "ContentPackaged", "Finished packaging content. The resulting video has 7 files with manifest 'manifest.mpd'.");
            _fixture.Bus.Publish<IContentPublished>(e =>
            {
                e.SetBasicJobProperties(job);
                e.Provider = StorageProvider.AzureBlob;
                e.RelativePublishStoragePath = "published";
                e.ManifestFileName = "manifest.mpd";
                e.FileCount = 7;
                e.TotalSizeInBytes = 2048;
            });
            Delivered(job, "ContentPublished", "Finished publishing the packaged content to 'AzureBlob' into the folder 'published'.");
            // JobSuccess carries the published folder.
            Delivered(job, "JobSuccess", $"SUCCESS: Finished the job '{job.JobId}'", json => Assert.Equal("published", (string)json["RelativePublishStoragePath"]));

            // The FTPS publisher writes finished.success with the manifest name, and no
            // finished.error.
            Assert.Equal("manifest.mpd", (string)JObject.Parse(File.ReadAllText(Path.Combine(FtpFolder(job), "finished.success")))["ManifestFileName"]);
            Assert.False(File.Exists(Path.Combine(FtpFolder(job), "finished.error")));
        }

        /// <summary>
        /// An event that the saga cannot handle yet (video encoded before pre-processing) fails on
        /// every retry and goes to the error queue; the error handler publishes IFinalJobsError with
        /// the job's decrypted properties, and the saga forwards it, without the internal exception
        /// text, and completes.
        /// </summary>
        [Fact]
        public void ASagaMessageThatKeepsFailingEndsTheJobWithAFinalErrorInEveryPublisher()
        {
            var job = StartJob();

            // A video result published before pre-processing, with no encoded files.
            _fixture.Bus.Publish<IVideoStreamsEncoded>(e =>
            {
                e.SetBasicJobProperties(job);
                e.EncodingId = Guid.NewGuid();
                e.EncodedFiles = new List<BlobFileLocation>();
            });

            // Error queue entries keep the failed message in a base64 Body; the entry for this job
            // is found by decoding it.
            var failed = JObject.Parse(StorageQueues.Take("error", m =>
                Encoding.UTF8.GetString(Convert.FromBase64String((string)JObject.Parse(m)["Body"])).Contains(job.JobId.ToString()), 180));
            // The message was retried 3 times and failed with a NullReferenceException before it
            // moved to the error queue.
            Assert.Equal("3", (string)failed["Headers"]["NServiceBus.Retries"]);
            Assert.Equal(typeof(NullReferenceException).FullName, (string)failed["Headers"]["NServiceBus.ExceptionInfo.ExceptionType"]);
            // The public text names the job, tenant and external id, while ExceptionMessage holds
            // only the generic text.
            Delivered(job, "FinalError", $"ERROR: the job '{job.JobId}' (tenant 'tenant1', external ID 'external-1'", json =>
                Assert.Equal("An unknown error occurred.", (string)json["ExceptionMessage"]));

            var error = JObject.Parse(File.ReadAllText(Path.Combine(FtpFolder(job), "finished.error")));
            Assert.Equal("external-1", (string)error["ExternalId"]);
            // The error file carries the external id and no stack trace.
            Assert.Null(error["StackTrace"]);
            // Polls up to 60 times 500 ms, about 30 s, for the saga to be removed.
            for (var i = 0; i < 60 && JobsRoleTests.SagaExists(job.JobId); i++) System.Threading.Thread.Sleep(500);
            Assert.False(JobsRoleTests.SagaExists(job.JobId));
        }

        /// <summary>
        /// A worker reports its failure through FinalErrorNotifier: the error code comes from the
        /// "ERROR CODE - nnnn" line that Validator writes into the public message.
        /// </summary>
        [Fact]
        public void AWorkersFinalErrorReachesThePublishersWithTheErrorCodeItParsed()
        {
            var job = StartJob();
            // The failed contract check throws, and Record.Exception keeps the exception for the
            // notifier.
            var failure = Record.Exception(() => Validator.Contract.ValidateIsTrue(false, "VideoStream", "No video stream after encoding", ErrorCodes.NoVideoStreamAfterEncoding));

            // Handle publishes the worker's final error for the job on the test bus.
            new FinalErrorNotifier<IFinalEncodingError>(_fixture.Bus).Handle(job, failure);

            Delivered(job, "FinalError", $"ERROR: the job '{job.JobId}'", json =>
            {
                // ErrorCode must equal the number after "ERROR CODE - " at the end of the message,
                // here 2002.
                Assert.Equal(2002, (int)json["ErrorCode"]);
                Assert.EndsWith("No video stream after encoding" + Environment.NewLine + "ERROR CODE - 2002", (string)json["ExceptionMessage"]);
            });
        }
    }
}
