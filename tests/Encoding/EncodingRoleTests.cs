/*
 * Runs the Encoding role in its own process beside the Jobs role fixture. It feeds them a job as
 * if acquisition had finished, then reads the queued packaging message or final error to check the
 * encodings. EncodingRolesFixture is created once for the test class: it starts the role under
 * mono, waits for its start line, and shares the prepared clips and the Jobs role fixture.
 * AudioEncodingRetryTests instead calls AudioEncodingProcessor.Encode directly, with local fakes
 * for the encoder, the analyzer and a slowly deleting local storage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Alsavex.Core.Configuration;
using Alsavex.Core.Encryption;
using Alsavex.Core.Extensions;
using Alsavex.Core.Logging;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Processing;
using Alsavex.EncodingWorkerRole;
using Alsavex.Infrastructure.Blob;
using Alsavex.Infrastructure.Events;
using Alsavex.Infrastructure.LocalStorage;
using Alsavex.Infrastructure.Logging;
using Alsavex.MediaProcessing.Metadata;
using Alsavex.Messages;
using Alsavex.Messages.Commands;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;
using Alsavex.Messages.Queue;
using Alsavex.Tests.Infrastructure;
using Alsavex.Tests.Jobs;
using Alsavex.Tests.MediaProcessing;
using Xunit;

namespace Alsavex.Tests.EncodingWorker
{
    /// <summary>
    /// The Jobs and Encoding roles under the role host, as the README starts them, and the clips that
    /// the Acquisition role would have prepared.
    /// </summary>
    public sealed class EncodingRolesFixture : IDisposable
    {
        private readonly Process _role;

        public EncodingRolesFixture()
        {
            Clips = new MediaClips();
            // Takes the second stream of clip.mkv (-map 0:1) into 16-bit PCM WAV, the file later
            // uploaded as the prepared English audio.
            MediaClips.Ffmpeg($"-i \"{Clips.Path("clip.mkv")}\" -map 0:1 -c:a pcm_s16le \"{Clips.Path("Audio-en.wav")}\"");
            Jobs = new JobsRoleFixture();
            // Trimming the trailing separator lets the Parent steps begin at the output folder
            // itself. For an output folder laid out as <root>/<project>/bin/<configuration>/net48,
            // four Parent steps reach <root>, and binary.Parent.Name is the configuration folder
            // used in the role paths.
            var binary = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = binary.Parent.Parent.Parent.Parent.FullName;
            var started = new ManualResetEventSlim();
            _role = new Process
            {
                StartInfo = new ProcessStartInfo("mono", $"\"{Path.Combine(root, "stubs", "RoleHost", "bin", binary.Parent.Name, "net48", "RoleHost.exe")}\" " +
                                                         $"\"{Path.Combine(root, "Alsavex.EncodingWorkerRole", "bin", binary.Parent.Name, "net48", "Alsavex.EncodingWorkerRole.dll")}\"")
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
                }
            };
            // The role counts as started once its output shows the worker line; until then the
            // constructor blocks on the event.
            _role.OutputDataReceived += (sender, e) =>
            {
                if (e.Data?.Contains("Running worker for Alsavex.EncodingWorkerRole") == true) started.Set();
            };
            // Standard error is redirected too, so it is read and dropped to keep the child
            // process from blocking on a full pipe.
            _role.ErrorDataReceived += (sender, e) => { };
            _role.Start();
            _role.BeginOutputReadLine();
            _role.BeginErrorReadLine();
            // If the role does not start within 3 minutes, Dispose is called here, because an
            // object whose constructor throws is never handed back to be disposed.
            if (!started.Wait(TimeSpan.FromMinutes(3)))
            {
                Dispose();
                throw new InvalidOperationException("The Encoding role did not start.");
            }
        }

        public MediaClips Clips { get; }

        public JobsRoleFixture Jobs { get; }

        public void Dispose()
        {
            // Kills the process only while it is running, then waits until it has gone before the
            // Jobs role and the clips are disposed.
            if (!_role.HasExited) _role.Kill();
            _role.WaitForExit();
            Jobs?.Dispose();
            Clips.Dispose();
        }
    }

    public class EncodingRoleTests : IClassFixture<EncodingRolesFixture>
    {
        private const string Tenant = "encoding-tests";
        private static readonly CloudStorageAccount Storage = CloudStorageAccount.Parse(StorageQueues.Connection);
        /// <summary>
        /// Queue messages are encrypted JSON; this service reads them with the key from the app
        /// settings and no old key.
        /// </summary>
        private static readonly RijndaelStringEncryptionService Encryption = new RijndaelStringEncryptionService(
            System.Configuration.ConfigurationManager.AppSettings["RijndaelEncryptionKey"], string.Empty);
        private readonly AzureBlobStorageClient _blobs = new AzureBlobStorageClient(StorageQueues.Connection, AzureBlobEncryptionFactory.Internal());
        private readonly EncodingRolesFixture _fixture;

        public EncodingRoleTests(EncodingRolesFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Queues are named after the lowercased type name. Read turns any text it cannot decrypt
        /// or deserialize into default, so other messages fail the job ID filter instead of
        /// throwing. The text Take returns is then read once more into the result.
        /// </summary>
        private static T TakeWork<T>(Guid jobId) where T : IHaveBasicJobProperties
        {
            T Read(string text)
            {
                try { return JsonConvert.DeserializeObject<T>(Encryption.Decrypt(text)); }
                catch (Exception) { return default(T); }
            }

            return Read(StorageQueues.Take(typeof(T).Name.ToLowerInvariant(), m => Read(m)?.JobId == jobId, 300));
        }

        /// <summary>
        /// Submits a job for two renditions and, in place of the Acquisition role, stores the prepared
        /// streams and publishes IContentPreProcessed, so the saga queues the encodings.
        /// </summary>
        private SubmitJob StartEncoding(string videoFile)
        {
            // Blob locations carry the development storage account's name and key as their
            // credentials.
            var account = CloudStorageAccount.DevelopmentStorageAccount.Credentials;
            var container = Storage.CreateCloudBlobClient().GetContainerReference(Tenant);
            container.CreateIfNotExists();
            container.GetBlockBlobReference("source/clip.mkv").UploadFromFile(_fixture.Clips.Path("clip.mkv"));
            ContentLocationSettings Location(string folder) => new ContentLocationSettings
            {
                Provider = StorageProvider.AzureBlob, UriPath = $"https://{account.AccountName}.blob.core.windows.net/{Tenant}/{folder}",
                CredentialsName = account.AccountName, CredentialsSecret = account.ExportBase64EncodedKey()
            };
            // Two DASH renditions are requested, 160x120 at 150 kbps and 320x240 at 300 kbps, and
            // the expression picks the .mkv file as video.
            var job = new SubmitJob
            {
                JobId = Guid.NewGuid(),
                TenantId = Tenant,
                MessagePublishers = new List<IMessagePublisherSettings>
                {
                    new AzureStorageQueueMessagePublisherSettings { Connection = StorageQueues.Connection, Format = MessagePublishingFormat.Json }
                },
                ContentAcquisition = Location("source"),
                ContentPreProcessing = new ContentPreProcessingSettings { VideoStreamExpression = @"\.mkv$" },
                ContentProcessing = new ContentProcessingSettings
                {
                    OutputFormat = OutputFormat.Dash,
                    VideoRepresentations = new List<VideoRepresentation>
                    {
                        new VideoRepresentation { BitrateInKbps = 150, Width = 160, Height = 120, TimeFactor = 1 },
                        new VideoRepresentation { BitrateInKbps = 300, Width = 320, Height = 240, TimeFactor = 2 }
                    }
                },
                ContentPublishing = Location("published")
            };
            _fixture.Jobs.Bus.Send(job);
            // Waiting for this job's AcquisitionMessage shows the job has been taken in before the
            // prepared streams are stored.
            TakeWork<AcquisitionMessage>(job.JobId);

            // Both files go under the job ID in the prepared folder; the video blob is always
            // named video.mp4, whichever clip supplies its content.
            var video = new BlobFileLocation(Tenant, "video.mp4", job.JobId.ToString(), Const.BlobPreparedFolder);
            var audio = new BlobFileLocation(Tenant, "Audio-en.wav", job.JobId.ToString(), Const.BlobPreparedFolder);
            using (var stream = File.OpenRead(_fixture.Clips.Path(videoFile)))
                _blobs.UploadFile(video, stream, ProcessingToken.None).Wait();
            using (var stream = File.OpenRead(_fixture.Clips.Path("Audio-en.wav")))
                _blobs.UploadFile(audio, stream, ProcessingToken.None).Wait();
            _fixture.Jobs.Bus.Publish<IContentPreProcessed>(e =>
            {
                e.SetBasicJobProperties(job);
                // The declared video lasts 8 s and the audio 6 s; the first test expects the
                // encoded audio to last about 8 s, the video's length.
                e.VideoStream = new BlobStream<VideoStreamInfo>
                {
                    Blob = video,
                    StreamInfo = new VideoStreamInfo { Width = 320, Height = 240, Framerate = 25, SampleAspectRatio = 1, Duration = TimeSpan.FromSeconds(8) }
                };
                e.AudioStreams = new List<BlobStream<AudioStreamInfo>>
                {
                    new BlobStream<AudioStreamInfo>
                    {
                        Blob = audio,
                        StreamInfo = new AudioStreamInfo { Language = "en", ChannelCount = 1, SamplingRate = 44100, Duration = TimeSpan.FromSeconds(6) }
                    }
                };
                e.SubtitleStreams = new List<BlobStream<SubtitleStreamInfo>>();
            });
            return job;
        }

        /// <summary>
        /// Downloads to a new GUID name with the blob's extension in the clips folder, and expects
        /// exactly one stream in the file.
        /// </summary>
        private MediaStream Download(BlobFileLocation blob)
        {
            var file = _fixture.Clips.Path(Guid.NewGuid() + Path.GetExtension(blob.FileName));
            _blobs.DownloadFile(blob, file, ProcessingToken.None).Wait();
            return new MediaInfoAnalyzer().Analyze(new FileInfo(file), ProcessingToken.None).Single();
        }

        [Fact]
        public void TheQueuedRenditionsAndAudioAreEncodedUploadedAndLeadToPackaging()
        {
            var job = StartEncoding("video.mp4");

            var packaging = TakeWork<PackagingPublishingMessage>(job.JobId);

            // Heights 120 and 240 show that both renditions were encoded, and each file's last
            // folder segment is the encoded video folder.
            Assert.Equal(new[] { 120, 240 }, packaging.VideoFiles.Select(v => Download(v).Height).OrderBy(h => h));
            Assert.All(packaging.VideoFiles, v => Assert.Equal(Const.BlobEncodedVideoFolder, v.FolderName.Split('/').Last()));
            var audio = packaging.AudioFiles.Single();
            Assert.Equal("en", audio.Language);
            var encodedAudio = Download(audio.BlobFile);
            Assert.Equal("en", encodedAudio.Language);
            // Declared at 6 s, the audio comes out between 7.9 and 8.1 s, matching the 8-second
            // video.
            Assert.InRange(encodedAudio.Duration.TotalSeconds, 7.9, 8.1);
        }

        [Fact]
        public void ASourceFfmpegCannotReadEndsInAFinalEncodingError()
        {
            var job = StartEncoding("broken.mp4");

            // The failure is looked for by job ID in the final error queue rather than in the
            // packaging queue.
            var error = StorageQueues.Take("finalerrorqueue", m => m.Contains(job.JobId.ToString()), 300);

            Assert.Contains("Could not encode video file", error);
        }
    }

    /// <summary>
    /// The audio encoding as the role's retry runs it: a failed attempt, then the next one at once,
    /// with a deletion of the job's folders that takes a second, as large files can.
    /// </summary>
    public class AudioEncodingRetryTests
    {
        [Fact]
        public async Task ARetryIsNotDisturbedByTheCleanupOfTheFailedAttempt()
        {
            // The configuration strategy is static, so it is set from the config file only when no
            // other test has set one.
            AlsavexConfigurationManager.Strategy = AlsavexConfigurationManager.Strategy ?? new ConfigFileConfigurationStrategy();
            var blobs = new AzureBlobStorageClient(StorageQueues.Connection, AzureBlobEncryptionFactory.Internal());
            var root = Path.Combine(Path.GetTempPath(), "encoding-retry-" + Guid.NewGuid().ToString("N"));
            // Deleting through this storage takes a second longer and the second encoding takes
            // two seconds, so a cleanup still running from the first attempt would overlap the
            // retry.
            var local = new SlowlyDeletingStorage(root);
            var message = new AudioEncodingMessage { JobId = Guid.NewGuid(), TenantId = "encoding-tests", ReferenceVideoDuration = TimeSpan.FromSeconds(6) };
            var source = new BlobFileLocation(message.TenantId, "Audio-en.wav", message.JobId.ToString(), Const.BlobPreparedFolder);
            Storage().CreateIfNotExists();
            // 1000 zero bytes are enough, because the encoder only copies the file and the
            // analyzer reports 6 s of audio whatever the file holds.
            using (var stream = new MemoryStream(new byte[1000]))
                await blobs.UploadFile(source, stream, ProcessingToken.None);
            message.Streams = new List<AudioStream>
            {
                new AudioStream
                {
                    SourceFile = source, Info = new AudioStreamInfo { Language = "en", ChannelCount = 1, Duration = TimeSpan.FromSeconds(6) },
                    TargetFile = new BlobFileLocation(message.TenantId, "Audio-en.mp4", message.JobId.ToString(), Const.BlobEncodedAudioFolder)
                }
            };
            var encoder = new EncoderFailingAtFirst();
            // Each call runs the whole encoding with the same message, storages and encoder, so
            // the second call is the retry.
            Task<List<EncodedFile>> Encode() => AudioEncodingProcessor.Encode(message, blobs, local, encoder, new AudioAnalyzer(),
                new NlogTransactionsLogger("EncodingTests", "test"), ProcessingToken.None, new NoRetryLog(), WarningsDispatcher.Instance);

            // The first call fails because the encoder reports no success.
            await Assert.ThrowsAnyAsync<Exception>(Encode);
            var encoded = await Encode();

            // The retry returns its single output under the target name.
            Assert.Equal("Audio-en.mp4", encoded.Single().BlobFile.FileName);
            Directory.Delete(root, true);
        }

        private static Microsoft.WindowsAzure.Storage.Blob.CloudBlobContainer Storage() =>
            CloudStorageAccount.Parse(StorageQueues.Connection).CreateCloudBlobClient().GetContainerReference("encoding-tests");

        private sealed class SlowlyDeletingStorage : LocalStorageClient
        {
            public SlowlyDeletingStorage(string root) : base(root)
            {
            }

            public override void Delete(DirectoryInfo directory)
            {
                Thread.Sleep(1000);
                base.Delete(directory);
            }
        }

        /// <summary>Fails the first attempt; later it takes two seconds and copies the source.</summary>
        private sealed class EncoderFailingAtFirst : IAudioEncoder
        {
            private int _calls;

            public ProcessingResult EncodeAudio(FileInfo audioStreamFile, FileInfo outputAudioFile, TimeSpan referenceDuration, int channels, string language, ProcessingToken token)
            {
                // _calls counts attempts on this instance, so only the first call fails, and it
                // leaves no output file.
                if (++_calls == 1) return new ProcessingResult { Success = false };
                Thread.Sleep(2000);
                // The output folder may not exist yet, and copying overwrites any earlier output.
                outputAudioFile.Directory.Create();
                audioStreamFile.CopyTo(outputAudioFile.FullName, true);
                return new ProcessingResult { Success = true, OutputFilePath = outputAudioFile.FullName };
            }
        }

        /// <summary>
        /// Reports one 6-second audio stream for every file, matching the reference duration in the
        /// message.
        /// </summary>
        private sealed class AudioAnalyzer : IMediaInfoAnalyzer
        {
            public List<MediaStream> Analyze(FileInfo file, ProcessingToken token) =>
                new List<MediaStream> { new MediaStream { MediaType = MediaType.Audio, Duration = TimeSpan.FromSeconds(6) } };
        }

        /// <summary>
        /// Returns no function log for the processor's retries.
        /// </summary>
        private sealed class NoRetryLog : IRetryLogger
        {
            public IRetriedFunctionLog GetLogger() => null;
        }
    }
}
