/*
 * Runs the Jobs worker role as a child mono process under the RoleHost stub and waits until it
 * logs that it has started on its queue. It then builds a bus set up like the Web API's, used to
 * send SubmitJob and to publish the events the other roles would send. Tests read what the role
 * produced: work messages from queues named after the message type, encrypted as whole JSON; job
 * events from the publisher queues; report rows; and the BasicJobSagaData table. The full-path
 * test publishes those roles' events in order and checks each following work message until the job
 * succeeds and its saga is removed. xUnit makes one fixture per test class, so the tests share one
 * role process, which Dispose stops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Alsavex.Core.Configuration;
using Alsavex.Core.Encryption;
using Alsavex.Core.Extensions;
using Alsavex.Core.NServiceBus;
using Alsavex.Infrastructure.Table;
using Alsavex.Init;
using Alsavex.Messages;
using Alsavex.Messages.Commands;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;
using Alsavex.Messages.Queue;
using Alsavex.Tests.Infrastructure;
using Xunit;

namespace Alsavex.Tests.Jobs
{
    /// <summary>
    /// The Jobs worker role running under the role host, as the README starts it, and a bus that
    /// sends and publishes the way the Web API and the workers do.
    /// </summary>
    public sealed class JobsRoleFixture : IDisposable
    {
        /// <summary>
        /// The one role process shared by the class's tests; it lives until Dispose.
        /// </summary>
        private readonly Process _role;

        public JobsRoleFixture()
        {
            // tests/bin/<Configuration>/net48
            var binary = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // From tests/bin/Debug/net48, four parents up reach the repository root, and the first
            // parent's name, here Debug, selects role host and role builds of the same
            // configuration.
            var root = binary.Parent.Parent.Parent.Parent.FullName;
            var configuration = binary.Parent.Name;
            // Set from the output handler's thread once the start line arrives, and waited on by
            // the constructor.
            var started = new ManualResetEventSlim();
            var output = new System.Text.StringBuilder();
            // mono runs RoleHost.exe with the role's dll as its argument; both paths are quoted in
            // case they contain spaces.
            _role = new Process
            {
                StartInfo = new ProcessStartInfo("mono", $"\"{Path.Combine(root, "stubs", "RoleHost", "bin", configuration, "net48", "RoleHost.exe")}\" " +
                                                         $"\"{Path.Combine(root, "Alsavex.JobsWorkerRole", "bin", configuration, "net48", "Alsavex.JobsWorkerRole.dll")}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            _role.OutputDataReceived += (sender, e) =>
            {
                // Output and error events arrive on separate threads, so the shared builder is
                // locked.
                lock (output) output.AppendLine(e.Data);
                // Data is null when the stream ends, hence the ?. and the comparison with true.
                if (e.Data?.Contains("started on queue alsavex-jobsworkerrole") == true) started.Set();
            };
            _role.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            _role.Start();
            // Without these two calls the handlers never receive lines, and a full output pipe
            // could stall the child.
            _role.BeginOutputReadLine();
            _role.BeginErrorReadLine();
            // Waits up to 180 one-second slices, stopping early on the start line or when the
            // process exits; the loop has no body.
            for (var i = 0; i < 180 && !started.Wait(1000) && !_role.HasExited; i++)
            {
            }
            // After a timeout or an early exit the process is stopped and its collected output
            // goes into the exception.
            if (!started.IsSet)
            {
                // A throwing constructor leaves no fixture for xUnit to dispose, so the process
                // has to be stopped here.
                Dispose();
                throw new InvalidOperationException("The Jobs role did not start: " + output);
            }

            try
            {
                // Built with the Web API's endpoint name and the config-file strategy, so sends
                // and publishes go out as the Web API's would.
                Bus = InfrastructureInitializer.InitWithServiceBusForWeb("Alsavex.WebApi", new ConfigFileConfigurationStrategy()).Resolve<IFullServiceBus>();
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
        }

        public IFullServiceBus Bus { get; }

        public void Dispose()
        {
            // Kill throws on a process that has already exited, hence the check.
            if (!_role.HasExited) _role.Kill();
            _role.WaitForExit();
        }
    }

    /// <summary>
    /// In the "Roles" collection, so no test that runs a worker role takes the work messages that
    /// these tests read from the shared queues.
    /// </summary>
    [Collection("Roles")]
    public class JobsRoleTests : IClassFixture<JobsRoleFixture>
    {
        private const string Account = "devstoreaccount1";
        private const string AccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        private static readonly CloudStorageAccount Storage = CloudStorageAccount.Parse(StorageQueues.Connection);
        /// <summary>
        /// Decrypts the work messages, which are encrypted with the same RijndaelEncryptionKey
        /// setting.
        /// </summary>
        private static readonly RijndaelStringEncryptionService Encryption = new RijndaelStringEncryptionService(
            System.Configuration.ConfigurationManager.AppSettings["RijndaelEncryptionKey"], string.Empty);

        private readonly JobsRoleFixture _fixture;

        public JobsRoleTests(JobsRoleFixture fixture)
        {
            _fixture = fixture;
        }

        internal static SubmitJob NewJob(string sourceFolder)
        {
            // Every job shares one container and differs only by JobId; the source blob is
            // uploaded again on each call.
            var container = "jobs-tests";
            var source = Storage.CreateCloudBlobClient().GetContainerReference(container);
            source.CreateIfNotExists();
            // source/ holds clip.mp4, which the stream expression below matches; a folder such as
            // missing-folder has no blobs at all.
            source.GetBlockBlobReference("source/clip.mp4").UploadText("clip");

            // Builds a location in the shared container under the given folder, with the account
            // name and key as credentials.
            ContentLocationSettings Location(string folder) => new ContentLocationSettings
            {
                Provider = StorageProvider.AzureBlob,
                UriPath = $"https://{Account}.blob.core.windows.net/{container}/{folder}",
                CredentialsName = Account,
                CredentialsSecret = AccountKey
            };

            return new SubmitJob
            {
                JobId = Guid.NewGuid(),
                TenantId = "tenant1",
                ExternalId = "external-1",
                MessagePublishers = new List<IMessagePublisherSettings>
                {
                    new AzureStorageQueueMessagePublisherSettings { Connection = StorageQueues.Connection, Format = MessagePublishingFormat.Json }
                },
                ContentAcquisition = Location(sourceFolder),
                ContentPreProcessing = new ContentPreProcessingSettings { VideoStreamExpression = @".*\.mp4$" },
                ContentProcessing = new ContentProcessingSettings
                {
                    OutputFormat = OutputFormat.Dash,
                    OptimizeFor = OptimizeFor.Quality,
                    VideoRepresentations = new List<VideoRepresentation>
                    {
                        new VideoRepresentation { BitrateInKbps = 800, Width = 640, Height = 360, TimeFactor = 1 },
                        new VideoRepresentation { BitrateInKbps = 2500, Width = 1280, Height = 720, TimeFactor = 2 }
                    }
                },
                ContentPublishing = Location("published")
            };
        }

        /// <summary>
        /// The queued work messages are JSON, encrypted as a whole.
        /// </summary>
        internal static T TakeWork<T>(Guid jobId) where T : IHaveBasicJobProperties
        {
            // Returns default on any text that fails to decrypt or parse, so messages in other
            // forms left on the shared queue are skipped instead of ending the search.
            T Read(string text)
            {
                try { return JsonConvert.DeserializeObject<T>(Encryption.Decrypt(text)); }
                catch (Exception) { return default(T); }
            }

            // The queue name is the type name lower-cased, so VideoEncodingMessage is read from
            // videoencodingmessage; the matching message is decrypted once to test it and again to
            // return it.
            return Read(StorageQueues.Take(typeof(T).Name.ToLowerInvariant(), m => Read(m)?.JobId == jobId));
        }

        /// <summary>
        /// Matches on the job id appearing anywhere in the raw message text.
        /// </summary>
        private static JObject TakeEvent(string queue, Guid jobId) =>
            JObject.Parse(StorageQueues.Take(queue, m => m.Contains(jobId.ToString())));

        private static JobReporting WaitForReport(SubmitJob job, Func<JobReporting, bool> done)
        {
            var storage = new ReportingTableStorage(StorageQueues.Connection);
            // Polls 120 times at 500 ms, about 60 seconds; the sleep sits in the loop's iterator,
            // so it runs after each failed check.
            for (var i = 0; i < 120; i++, Thread.Sleep(500))
            {
                var report = storage.Get(job.TenantId, job.JobId);
                if (report != null && done(report)) return report;
            }
            throw new TimeoutException("The job report was not written.");
        }

        /// <summary>The Acquisition role's last event: one prepared video and one English audio stream.</summary>
        internal static void PublishPreProcessed(IFullServiceBus bus, SubmitJob job)
        {
            var jobFolder = job.JobId.ToString();
            // Stands for the Acquisition role's last event: one prepared 1280×720 video of 10
            // seconds and one stereo English audio stream.
            bus.Publish<IContentPreProcessed>(e =>
            {
                e.SetBasicJobProperties(job);
                e.VideoStream = new BlobStream<VideoStreamInfo>
                {
                    Blob = new BlobFileLocation(job.TenantId, "video.mp4", jobFolder, Const.BlobPreparedFolder),
                    StreamInfo = new VideoStreamInfo { Width = 1280, Height = 720, Framerate = 25, SampleAspectRatio = 1, Duration = TimeSpan.FromSeconds(10) }
                };
                e.AudioStreams = new List<BlobStream<AudioStreamInfo>>
                {
                    new BlobStream<AudioStreamInfo>
                    {
                        Blob = new BlobFileLocation(job.TenantId, "audio-en.wav", jobFolder, Const.BlobPreparedFolder),
                        StreamInfo = new AudioStreamInfo { Language = "en", ChannelCount = 2, SamplingRate = 48000, Duration = TimeSpan.FromSeconds(10) }
                    }
                };
                e.SubtitleStreams = new List<BlobStream<SubtitleStreamInfo>>();
                e.AudioLanguages = new List<string> { "en" };
                e.SubtitleLanguages = new List<string>();
            });
        }

        /// <summary>
        /// Queries the saga table directly on its JobId column, so the result does not depend on
        /// the persister's own lookups.
        /// </summary>
        internal static bool SagaExists(Guid jobId) =>
            Storage.CreateCloudTableClient().GetTableReference("BasicJobSagaData")
                .ExecuteQuery(new TableQuery().Where(TableQuery.GenerateFilterConditionForGuid("JobId", QueryComparisons.Equal, jobId))).Any();

        private SubmitJob StartJob()
        {
            var job = NewJob("source");
            // SubmitJob is sent as a command; the remaining messages are published as events.
            _fixture.Bus.Send(job);

            var acquisition = TakeWork<AcquisitionMessage>(job.JobId);
            Assert.Equal(job.ContentAcquisition.UriPath, acquisition.ContentLocation.UriPath);
            // The acquisition work message carries the credentials secret, which is readable once
            // the message is decrypted.
            Assert.Equal(AccountKey, acquisition.ContentLocation.CredentialsSecret);
            var created = TakeEvent("jobcreatedqueue", job.JobId);
            Assert.Equal("external-1", (string)created["ExternalId"]);
            // The created event lists the configured publishers by class name.
            Assert.Equal("AzureStorageQueueMessagePublisher", (string)created["MessagePublisherTypes"][0]);
            // Waits until the report has a JobStartTime, then checks that the job's OptimizeFor
            // setting reached it.
            Assert.Equal(OptimizeFor.Quality, WaitForReport(job, report => report.JobStartTime != null).EncodingOptimizedFor);
            Assert.True(SagaExists(job.JobId));
            return job;
        }

        [Fact]
        public void ASubmittedJobIsValidatedQueuedForAcquisitionCreatedAndReported()
        {
            StartJob();
        }

        [Fact]
        public void AJobWhoseSourceCannotBeReachedEndsWithAFinalErrorAndCompletes()
        {
            var job = NewJob("missing-folder");
            _fixture.Bus.Send(job);

            var error = TakeEvent("finalerrorqueue", job.JobId);
            Assert.Contains("Pre-validation failed", (string)error["ExceptionMessage"]);
            Assert.False(WaitForReport(job, report => report.Success != null).Success);
            // Removing the saga can lag behind the report, so this polls up to 60 × 500 ms before
            // asserting it is gone.
            for (var i = 0; i < 60 && SagaExists(job.JobId); i++) Thread.Sleep(500);
            Assert.False(SagaExists(job.JobId));
        }

        /// <summary>
        /// The tenant is told the public text alone, not the storage client's error behind it.
        /// </summary>
        [Fact]
        public void AJobWhoseSourceRefusesTheCredentialsEndsWithAFinalErrorOfThePublicTextOnly()
        {
            var job = NewJob("source");
            // Replaces the account key with a different well-formed Base64 value, so the storage
            // refuses the credentials.
            job.ContentAcquisition.CredentialsSecret = Convert.ToBase64String(new byte[64]);
            _fixture.Bus.Send(job);

            var error = TakeEvent("finalerrorqueue", job.JobId);
            // An exact match, so any storage client error text added to the message fails the
            // test.
            Assert.Equal($"Pre-validation failed. Could not connect to location \"{job.ContentAcquisition.UriPath}\".", (string)error["ExceptionMessage"]);
        }

        [Fact]
        public void AJobWithoutMessagePublishersIsCreatedAndQueuedForAcquisition()
        {
            var job = NewJob("source");
            job.MessagePublishers = null;
            _fixture.Bus.Send(job);

            // The acquisition work is queued even when no publisher is configured.
            Assert.Equal(job.ContentAcquisition.UriPath, TakeWork<AcquisitionMessage>(job.JobId).ContentLocation.UriPath);
            // Only IJobCreated reports the job's own settings; a failed SubmitJob leaves the default.
            Assert.Null(WaitForReport(job, report => report.EncodingOptimizedFor == OptimizeFor.Quality).Success);
        }

        [Fact]
        public void TheWorkersEventsLeadThroughEncodingAndPackagingToSuccess()
        {
            var job = StartJob();
            PublishPreProcessed(_fixture.Bus, job);

            // The two video messages together must carry both representations, 800 and 2500 kbps;
            // their order on the queue is not fixed, so the bitrates are sorted.
            var videos = new[] { TakeWork<VideoEncodingMessage>(job.JobId), TakeWork<VideoEncodingMessage>(job.JobId) };
            Assert.Equal(new[] { 800, 2500 }, videos.SelectMany(v => v.TargetRepresentations).Select(r => r.BitrateInKbps).OrderBy(b => b));
            var audio = TakeWork<AudioEncodingMessage>(job.JobId);
            // The English audio target is expected as audio-en.mp4 although the prepared source is
            // audio-en.wav.
            Assert.Equal("audio-en.mp4", audio.Streams.Single().TargetFile.FileName);

            foreach (var video in videos)
            {
                // One encoded event is published per video work message, carrying that message's
                // EncodingId.
                _fixture.Bus.Publish<IVideoStreamsEncoded>(e =>
                {
                    e.SetBasicJobProperties(job);
                    e.EncodingId = video.EncodingId;
                    // Names files after each bitrate, for example video-800.mp4, inside the work
                    // message's target location.
                    e.EncodedFiles = video.TargetRepresentations.Select(r => new BlobFileLocation(video.TargetLocation, $"video-{r.BitrateInKbps}.mp4")).ToList();
                });
            }
            _fixture.Bus.Publish<IAudioStreamsEncoded>(e =>
            {
                e.SetBasicJobProperties(job);
                e.EncodedFiles = new List<EncodedFile> { new EncodedFile { BlobFile = audio.Streams.Single().TargetFile, Language = "en" } };
            });

            // Once both video events and the audio event are published, a packaging work message
            // has to appear for the job.
            var packaging = TakeWork<PackagingPublishingMessage>(job.JobId);
            // Two video files, one per representation reported above.
            Assert.Equal(2, packaging.VideoFiles.Count);
            Assert.Equal("audio-en.mp4", packaging.AudioFiles.Single().BlobFile.FileName);
            Assert.Equal(job.ContentPublishing.UriPath, packaging.PublishSettings.UriPath);

            _fixture.Bus.Publish<IContentPublished>(e =>
            {
                e.SetBasicJobProperties(job);
                e.Provider = StorageProvider.AzureBlob;
                e.RelativePublishStoragePath = "published";
                e.ManifestFileName = "manifest.mpd";
                // The size published here has to come back in the report as
                // PublishedFilesSizeInBytes.
                e.TotalSizeInBytes = 1234;
            });

            Assert.Equal("manifest.mpd", (string)TakeEvent("jobsuccessqueue", job.JobId)["ManifestFileName"]);
            var report = WaitForReport(job, r => r.Success != null);
            Assert.True(report.Success);
            Assert.Equal(1234, report.PublishedFilesSizeInBytes);
            // The saga may be removed after the success report is written, so this polls up to 60
            // × 500 ms.
            for (var i = 0; i < 60 && SagaExists(job.JobId); i++) Thread.Sleep(500);
            Assert.False(SagaExists(job.JobId));
        }
    }
}
