/*
 * End-to-end tests of content acquisition. A fixture starts the Jobs and Acquisition worker roles
 * as mono child processes, generates one small media set and resolves a service bus. Each test
 * places that media at one kind of source: an FTPS folder, an encrypted blob folder or the fasp
 * server folder. It then sends a SubmitJob over the bus and takes the job's events and queued work
 * from storage queues, picking messages by job id because the queues are shared. xUnit builds the
 * fixture before the class's first test and disposes it, killing the roles, after the last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Alsavex.Core.Configuration;
using Alsavex.Core.Encryption;
using Alsavex.Core.NServiceBus;
using Alsavex.Init;
using Alsavex.Messages;
using Alsavex.Messages.Commands;
using Alsavex.Messages.Core;
using Alsavex.Messages.Queue;
using Alsavex.Tests.Infrastructure;
using Alsavex.Tests.MediaProcessing;
using Xunit;

// The role tests start worker roles that take from the same storage queues, so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alsavex.Tests.Acquisition
{
    /// <summary>
    /// The Jobs and Acquisition roles under the role host, as the README starts them, the Aspera
    /// stand-in's server folder, and a source of one video with French audio, German audio in a file
    /// named by the language expression and English SRT subtitles.
    /// </summary>
    public sealed class AcquisitionRolesFixture : IDisposable
    {
        /// <summary>
        /// The fasp server serves this folder; its "alsavex" subfolder is the home of the user the
        /// fasp test logs in as.
        /// </summary>
        internal static readonly string AsperaRoot = Path.Combine(Path.GetTempPath(), "alsavex-aspera-server");
        /// <summary>
        /// Every role process started by the constructor; Dispose kills them.
        /// </summary>
        private readonly List<Process> _roles = new List<Process>();

        public AcquisitionRolesFixture()
        {
            // The password file and the environment variable must exist before the roles start,
            // because child processes inherit the environment as it is when they are launched.
            Directory.CreateDirectory(Path.Combine(AsperaRoot, "alsavex"));
            File.WriteAllText(Path.Combine(AsperaRoot, "alsavex.password"), "secret");
            Environment.SetEnvironmentVariable("ASPERA_SERVER_ROOT", AsperaRoot);

            // Media is an auto-property initializer, so it is already set when the constructor
            // body runs.
            Directory.CreateDirectory(Media);
            // A 6 second, 320x240 test pattern with a 440 Hz tone whose audio stream is tagged
            // French; this embedded tag is the only source of the "fr" language.
            MediaClips.Ffmpeg($"-f lavfi -i testsrc=size=320x240:rate=25:duration=6 -f lavfi -i sine=frequency=440:duration=6 -c:v libx264 -preset ultrafast -pix_fmt yuv420p -c:a aac -metadata:s:a:0 language=fra \"{Path.Combine(Media, "movie.mp4")}\"");
            // The "_de" in the name is what AudioFileLanguageExpression captures, giving the "de"
            // audio language.
            MediaClips.Ffmpeg($"-f lavfi -i sine=frequency=660:duration=6 -c:a aac \"{Path.Combine(Media, "movie_de.m4a")}\"");
            // Two subtitle cues; "_en" in the name is captured by SubtitleFileLanguageExpression.
            File.WriteAllText(Path.Combine(Media, "movie_en.srt"), "1\n00:00:00,500 --> 00:00:02,000\nHello\n\n2\n00:00:03,000 --> 00:00:05,000\nWorld\n");

            // Work left on the acquisition queue by other tests would come before this class's jobs.
            var acquisitionQueue = CloudStorageAccount.Parse(StorageQueues.Connection).CreateCloudQueueClient().GetQueueReference("acquisitionmessage");
            // Created first so that Clear has a queue to act on during a first run against fresh
            // storage.
            acquisitionQueue.CreateIfNotExists();
            // Emptied before the roles start, so the acquisition role cannot take stale work
            // before it is cleared.
            acquisitionQueue.Clear();
            // StartRole blocks until the role prints its ready line, so the Jobs role is running
            // before the Acquisition role starts and both run before any job is sent.
            _roles.Add(StartRole("Alsavex.JobsWorkerRole", "Alsavex.JobsWorkerRole", "started on queue alsavex-jobsworkerrole"));
            _roles.Add(StartRole("Alsavex.AcquisitionWorkerRole", "Alsavex.AcquisitionWorkerRole", "Running worker for Alsavex.AcquisitionWorkerRole"));
            // The bus lives in the test process and is set up the way the web endpoint sets up its
            // own; the tests send their SubmitJob messages through it.
            Bus = InfrastructureInitializer.InitWithServiceBusForWeb("Alsavex.WebApi", new ConfigFileConfigurationStrategy()).Resolve<IFullServiceBus>();
        }

        /// <summary>Runs mono RoleHost.exe with the role's assembly and waits for the line that tells it runs.</summary>
        private static Process StartRole(string part, string assembly, string readyLine)
        {
            // BaseDirectory is the test output folder, for example <root>/tests/bin/Debug/net48/;
            // trimming the separator makes the folder walk start at net48.
            var output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // Four levels up from net48 (Debug, bin, tests) is the repository root;
            // output.Parent.Name ("Debug" in the example) picks the same build configuration for
            // RoleHost and the role.
            var root = output.Parent.Parent.Parent.Parent.FullName;
            // Holds both output streams so that a failed start can report everything the role
            // printed.
            var log = new StringBuilder();
            var started = new ManualResetEventSlim();
            var role = new Process
            {
                StartInfo = new ProcessStartInfo("mono", $"\"{Path.Combine(root, "stubs", "RoleHost", "bin", output.Parent.Name, "net48", "RoleHost.exe")}\" " +
                                                         $"\"{Path.Combine(root, part, "bin", output.Parent.Name, "net48", assembly + ".dll")}\"")
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
                }
            };
            // The per-role log file is deleted first so it holds only this run; File.Delete does
            // nothing when the file is absent.
            var logFile = Path.Combine(Path.GetTempPath(), assembly + ".test.log");
            File.Delete(logFile);
            // One handler serves stdout and stderr, whose events arrive on different threads; the
            // lock keeps the StringBuilder and the file appends from interleaving.
            DataReceivedEventHandler read = (sender, e) =>
            {
                lock (log)
                {
                    log.AppendLine(e.Data);
                    File.AppendAllText(logFile, e.Data + Environment.NewLine);
                }

                // e.Data is null when a stream closes; the null-conditional check then yields
                // false instead of throwing.
                if (e.Data?.Contains(readyLine) == true) started.Set();
            };
            role.OutputDataReceived += read;
            role.ErrorDataReceived += read;
            role.Start();
            role.BeginOutputReadLine();
            role.BeginErrorReadLine();
            // The empty body is intended: each pass waits at most one second, so the wait ends
            // after at most 180 seconds, as soon as the ready line appears, or once the process
            // has exited.
            for (var i = 0; i < 180 && !started.Wait(1000) && !role.HasExited; i++)
            {
            }

            // The role either timed out or exited before becoming ready; it is killed only when
            // still running, and the exception carries the collected output.
            if (!started.IsSet)
            {
                if (!role.HasExited) role.Kill();
                throw new InvalidOperationException($"The role {assembly} did not start: {log}");
            }

            return role;
        }

        /// <summary>
        /// A new folder name per fixture, so generated media never mixes with earlier runs.
        /// </summary>
        internal string Media { get; } = Path.Combine(Path.GetTempPath(), "acquisition-" + Guid.NewGuid().ToString("N"));

        public IFullServiceBus Bus { get; }

        public void Dispose()
        {
            // The roles are killed and awaited so they stop taking from the shared queues once
            // this class's tests are done.
            foreach (var role in _roles)
            {
                role.Kill();
                role.WaitForExit();
            }
        }
    }

    public class AcquisitionRoleTests : IClassFixture<AcquisitionRolesFixture>
    {
        /// <summary>
        /// The same storage account the queues use; it holds the blob sources and the prepared
        /// streams.
        /// </summary>
        private static readonly CloudStorageAccount Storage = CloudStorageAccount.Parse(StorageQueues.Connection);
        private readonly AcquisitionRolesFixture _fixture;

        public AcquisitionRoleTests(AcquisitionRolesFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Leaving out the .mp4 leaves only movie_de.m4a and movie_en.srt, which is the no-video
        /// case.
        /// </summary>
        private IEnumerable<string> MediaFiles(bool withVideo) =>
            Directory.GetFiles(_fixture.Media).Where(f => withVideo || !f.EndsWith(".mp4"));

        /// <summary>
        /// Each job gets a new JobId, which is how TakeEvent and TakeWork tell its messages apart
        /// on shared queues. Events are published as JSON to storage queues, which TakeEvent
        /// parses. The expressions select movie.mp4 as the video and take the language from the
        /// "_xx" file-name suffixes. Publishing targets the acquisition-published container of the
        /// development account.
        /// </summary>
        private SubmitJob Submit(ContentLocationSettings source)
        {
            var account = CloudStorageAccount.DevelopmentStorageAccount.Credentials;
            var job = new SubmitJob
            {
                JobId = Guid.NewGuid(),
                TenantId = "acquisition-tests",
                MessagePublishers = new List<IMessagePublisherSettings>
                {
                    new AzureStorageQueueMessagePublisherSettings {Connection = StorageQueues.Connection, Format = MessagePublishingFormat.Json}
                },
                ContentAcquisition = source,
                ContentPreProcessing = new ContentPreProcessingSettings
                {
                    VideoStreamExpression = @"^movie\.mp4$", AudioFileLanguageExpression = @"_(\w\w)\.m4a$", SubtitleFileLanguageExpression = @"_(\w\w)\.srt$"
                },
                ContentProcessing = new ContentProcessingSettings
                {
                    OutputFormat = OutputFormat.Dash,
                    VideoRepresentations = new List<VideoRepresentation> {new VideoRepresentation {BitrateInKbps = 400, Width = 320, Height = 240, TimeFactor = 1}}
                },
                ContentPublishing = new ContentLocationSettings
                {
                    Provider = StorageProvider.AzureBlob, UriPath = $"https://{account.AccountName}.blob.core.windows.net/acquisition-published/out",
                    CredentialsName = account.AccountName, CredentialsSecret = account.ExportBase64EncodedKey()
                }
            };
            // The returned job supplies JobId and TenantId to the assertions.
            _fixture.Bus.Send(job);
            return job;
        }

        /// <summary>
        /// Takes from the queue the first message whose text contains the job id and parses it as
        /// JSON; 120 is passed as Take's limit.
        /// </summary>
        private static JObject TakeEvent(string queue, Guid jobId) =>
            JObject.Parse(StorageQueues.Take(queue, m => m.Contains(jobId.ToString()), 120));

        /// <summary>
        /// Work messages sit on a queue named after the message type in lower case, for example
        /// videoencodingmessage, and are encrypted with the RijndaelEncryptionKey app setting. A
        /// message that fails to decrypt or deserialize counts as not matching rather than stopping
        /// the search.
        /// </summary>
        private static void TakeWork<T>(Guid jobId) where T : IHaveBasicJobProperties
        {
            var encryption = new RijndaelStringEncryptionService(System.Configuration.ConfigurationManager.AppSettings["RijndaelEncryptionKey"], string.Empty);
            StorageQueues.Take(typeof(T).Name.ToLowerInvariant(), m =>
            {
                try { return JsonConvert.DeserializeObject<T>(encryption.Decrypt(m)).JobId == jobId; }
                catch (Exception) { return false; }
            });
        }

        /// <summary>The Done-when of acquisition: the saga saw all three events and queued the encodings; the prepared streams are stored.</summary>
        private static void AssertAcquiredMappedAndPreProcessed(SubmitJob job)
        {
            // Three files were acquired: movie.mp4, movie_de.m4a and movie_en.srt.
            Assert.Equal(3, (int) TakeEvent("contentacquiredqueue", job.JobId)["FileCount"]);
            var mapped = TakeEvent("contentmappedqueue", job.JobId);
            Assert.Equal("movie.mp4", (string) mapped["VideoStreamMapping"]["FileName"]);
            var preProcessed = TakeEvent("contentpreprocessedqueue", job.JobId);
            // "de" comes from the file name and "fr" from the embedded stream tag; the languages
            // are sorted because their order is not fixed.
            Assert.Equal(new[] {"de", "fr"}, preProcessed["AudioLanguages"].Select(l => (string) l).OrderBy(l => l));
            Assert.Equal(new[] {"en"}, preProcessed["SubtitleLanguages"].Select(l => (string) l));
            TakeWork<VideoEncodingMessage>(job.JobId);
            TakeWork<AudioEncodingMessage>(job.JobId);

            // A flat listing under "<jobId>/<prepared folder>/" in the tenant's container, reduced
            // to bare file names.
            var prepared = Storage.CreateCloudBlobClient().GetContainerReference(job.TenantId)
                .ListBlobs($"{job.JobId}/{Const.BlobPreparedFolder}/", true).Select(b => Path.GetFileName(b.Uri.AbsolutePath));
            // With ordinal ordering, upper case sorts before lower case, so "Audio-de.wav",
            // "Audio-fr.wav" and "Subtitle-en.mp4" (A=65, S=83) come before "movie.mp4" (m=109).
            Assert.Equal(new[] {"Audio-de.wav", "Audio-fr.wav", "Subtitle-en.mp4", "movie.mp4"}, prepared.OrderBy(n => n, StringComparer.Ordinal));
        }

        /// <summary>
        /// Copies the media into a new folder under the FTP server's on-disk root and returns the
        /// folder name for the source URI.
        /// </summary>
        private string StageOnFtp(bool withVideo)
        {
            var folder = "job-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(FileClientTests.FtpRoot, folder));
            foreach (var file in MediaFiles(withVideo))
                File.Copy(file, Path.Combine(FileClientTests.FtpRoot, folder, Path.GetFileName(file)));
            return folder;
        }

        [Fact]
        public void AnFtpsSourceIsAcquiredMappedAndPreparedForEncoding()
        {
            // The ftps scheme on port 9990 is the implicit FTPS server.
            var job = Submit(new ContentLocationSettings
            {
                Provider = StorageProvider.Ftps, UriPath = $"ftps://127.0.0.1:9990/{StageOnFtp(true)}/", CredentialsName = "alsavexftp", CredentialsSecret = "alsavexftp"
            });
            AssertAcquiredMappedAndPreProcessed(job);
        }

        [Fact]
        public void AnAesEncryptedBlobSourceOnTheEmulatorIsDecryptedAndPrepared()
        {
            var account = CloudStorageAccount.DevelopmentStorageAccount.Credentials;
            var folder = Guid.NewGuid().ToString("N");
            var container = Storage.CreateCloudBlobClient().GetContainerReference("acquisition-sources");
            container.CreateIfNotExists();
            foreach (var file in MediaFiles(true))
            {
                // Encrypted with FileClientTests' key and IV, the same values the job passes below
                // as base64, so the role can decrypt the files.
                var encrypted = FileClientTests.Encrypt(File.ReadAllBytes(file));
                container.GetBlockBlobReference($"{folder}/{Path.GetFileName(file)}").UploadFromByteArray(encrypted, 0, encrypted.Length);
            }

            var job = Submit(new ContentLocationSettings
            {
                Provider = StorageProvider.AzureBlob, UriPath = $"https://{account.AccountName}.blob.core.windows.net/acquisition-sources/{folder}/",
                CredentialsName = account.AccountName, CredentialsSecret = account.ExportBase64EncodedKey(),
                Base64AesKey = Convert.ToBase64String(FileClientTests.Key), Base64AesIv = Convert.ToBase64String(FileClientTests.Iv)
            });
            AssertAcquiredMappedAndPreProcessed(job);
        }

        [Fact]
        public void AnAsperaSourceIsFetchedThroughTheStandIn()
        {
            var folder = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(AcquisitionRolesFixture.AsperaRoot, "alsavex", folder));
            foreach (var file in MediaFiles(true))
                File.Copy(file, Path.Combine(AcquisitionRolesFixture.AsperaRoot, "alsavex", folder, Path.GetFileName(file)));

            var job = Submit(new ContentLocationSettings
            {
                Provider = StorageProvider.Fasp, UriPath = $"fasp://127.0.0.1/{folder}/", CredentialsName = "alsavex", CredentialsSecret = "secret"
            });
            AssertAcquiredMappedAndPreProcessed(job);
        }

        [Fact]
        public void ASourceWithoutVideoEndsInAFinalErrorNamingWhatEachFileHeld()
        {
            // The ftpes scheme on port 2121 is explicit FTPS; this folder holds no .mp4.
            var job = Submit(new ContentLocationSettings
            {
                Provider = StorageProvider.Ftps, UriPath = $"ftpes://127.0.0.1:2121/{StageOnFtp(false)}/", CredentialsName = "alsavexftp", CredentialsSecret = "alsavexftp"
            });

            // The final error has to name each file together with the stream counts found in it.
            var error = (string) TakeEvent("finalerrorqueue", job.JobId)["ExceptionMessage"];
            Assert.Contains("'movie_de.m4a' and found no video stream, 1 audio stream(s) and 0 subtitle stream(s)", error);
            Assert.Contains("'movie_en.srt' and found no video stream, 0 audio stream(s) and 1 subtitle stream(s)", error);

            // The downloaded files do not stay in the role's working folder after the failure.
            var input = Path.Combine(Path.GetTempPath(), job.TenantId, job.JobId.ToString(), "input");
            // Cleanup may finish after the error event is published, so the folder is polled for
            // up to 20 × 500 ms = 10 s before the assertion.
            for (var i = 0; i < 20 && Directory.Exists(input); i++) Thread.Sleep(500);
            Assert.False(Directory.Exists(input));
        }
    }
}
