/*
 * Runs the Packaging/Publishing role against real media and storage. A fixture starts the role
 * host under mono with the role's assembly and builds the media with ffmpeg. Each test drives a
 * job through the Jobs role's saga until the packaging message is queued. RunUpToPackaging submits
 * the job, waits for each work message the saga queues and answers it by uploading media and
 * publishing that worker's event, so its steps follow the saga's order: acquisition,
 * pre-processing, then video and audio encoding. The tests then take the role's events from
 * storage queues and load the published DASH manifest from the FTPS root or from blob storage to
 * check adaptation sets, languages and content protection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Alsavex.Core;
using Alsavex.Core.Configuration;
using Alsavex.Core.Encryption;
using Alsavex.Core.Extensions;
using Alsavex.Core.Processing;
using Alsavex.Infrastructure.Blob;
using Alsavex.Messages;
using Alsavex.Messages.Commands;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;
using Alsavex.Messages.Queue;
using Alsavex.Tests.Acquisition;
using Alsavex.Tests.Infrastructure;
using Alsavex.Tests.Jobs;
using Xunit;

namespace Alsavex.Tests.Packaging
{
    /// <summary>
    /// The Packaging/Publishing role under the role host, as the README starts it, and the encoded
    /// streams of a 6 s clip (one video, English and German audio, English subtitles) made by ffmpeg.
    /// </summary>
    public sealed class PackagingRoleFixture : IDisposable
    {
        /// <summary>
        /// The role host process; it runs for the whole test class and Dispose stops it.
        /// </summary>
        private readonly Process _role;

        public PackagingRoleFixture()
        {
            var root = FileClientTests.RepositoryRoot();
            // Takes the build configuration from the output path: for a base directory such as
            // .../bin/Debug/net48/, the trailing separator is trimmed, the parent of net48 is
            // Debug, and that name picks the RoleHost and role builds of the same configuration.
            var configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            // mono runs RoleHost.exe with the role assembly's path as its one argument; both paths
            // are quoted so spaces in the repository root do not split them.
            _role = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(root, "stubs", "RoleHost", "bin", configuration, "net48", "RoleHost.exe")}\" " +
                $"\"{Path.Combine(root, "Alsavex.PackagingPublishingWorkerRole", "bin", configuration, "net48", "Alsavex.PackagingPublishingWorkerRole.dll")}\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            });
            // The handlers discard every line; reading both redirected streams asynchronously
            // keeps their pipes drained, so the role does not block once a pipe's buffer fills.
            _role.OutputDataReceived += (sender, e) => { };
            _role.ErrorDataReceived += (sender, e) => { };
            _role.BeginOutputReadLine();
            _role.BeginErrorReadLine();

            // Media is already set here, because property initializers run before the constructor
            // body; every ffmpeg call below writes into this folder.
            Directory.CreateDirectory(Media);
            // A 6 s test pattern at 25 fps with a GOP of 50 frames and scene-cut keyframes off, so
            // keyframes fall exactly every 2 s; 320x180 matches the representation and stream info
            // that RunUpToPackaging declares.
            Ffmpeg("-f lavfi -i testsrc=size=320x180:rate=25 -t 6 -c:v libx264 -g 50 -sc_threshold 0 -pix_fmt yuv420p video.mp4");
            // Two sine tones tagged eng and ger become the encoded English and German audio, and
            // AssertEveryStreamWithItsLanguage expects exactly these tags.
            Ffmpeg("-f lavfi -i sine=f=440:d=6 -c:a aac -ac 2 -metadata:s:a:0 language=eng audio-en.mp4");
            Ffmpeg("-f lavfi -i sine=f=660:d=6 -c:a aac -ac 2 -metadata:s:a:0 language=ger audio-de.mp4");
            // Two cues, 0.5 to 2 s and 3 to 5 s, both inside the 6 s clip.
            File.WriteAllText(Path.Combine(Media, "en.srt"), "1\n00:00:00,500 --> 00:00:02,000\nHello\n\n2\n00:00:03,000 --> 00:00:05,000\nWorld\n");
            // Converts the SRT into TTML in MP4 tagged eng, the single text language that the
            // manifest check accepts.
            Ffmpeg("-i en.srt -c:s ttml -metadata:s:s:0 language=eng Text-en.mp4");
        }

        /// <summary>
        /// A new temp folder for each fixture instance, named with a dashless GUID, so concurrent
        /// runs do not overwrite each other's media.
        /// </summary>
        internal string Media { get; } = Path.Combine(Path.GetTempPath(), "packaging-" + Guid.NewGuid().ToString("N"));

        private void Ffmpeg(string arguments)
        {
            // -y overwrites outputs without a prompt and -loglevel error keeps ffmpeg quiet;
            // running in Media makes the relative input and output names resolve there.
            using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-y -loglevel error " + arguments) { UseShellExecute = false, WorkingDirectory = Media }))
            {
                ffmpeg.WaitForExit();
                // A failing ffmpeg call throws from the constructor, so the fixture and every test
                // that uses it fail.
                Assert.Equal(0, ffmpeg.ExitCode);
            }
        }

        public void Dispose()
        {
            // Kill is called only on a running process; WaitForExit then waits until it is gone.
            if (!_role.HasExited) _role.Kill();
            _role.WaitForExit();
        }
    }

    /// <summary>
    /// Jobs run through the Jobs role's saga up to the PackagingPublishingMessage, playing the
    /// acquisition and encoding workers; the Packaging/Publishing role takes it from there.
    /// </summary>
    public class PackagingRoleTests : IClassFixture<JobsRoleFixture>, IClassFixture<PackagingRoleFixture>
    {
        /// <summary>
        /// Account name and key used in BlobLocation's URI and passed on as the job's storage
        /// credentials.
        /// </summary>
        private const string Account = "devstoreaccount1";
        private const string AccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        /// <summary>
        /// One container holds the source blob and each blob-published folder.
        /// </summary>
        private const string Container = "packaging-tests";
        /// <summary>
        /// Parsed once from the same connection string that the queues and the blob client use.
        /// </summary>
        private static readonly CloudStorageAccount Storage = CloudStorageAccount.Parse(StorageQueues.Connection);
        /// <summary>
        /// Work messages on the queues are encrypted; TakeWork decrypts them with this service,
        /// which is built from the app setting key.
        /// </summary>
        private static readonly RijndaelStringEncryptionService Encryption = new RijndaelStringEncryptionService(
            System.Configuration.ConfigurationManager.AppSettings["RijndaelEncryptionKey"], string.Empty);

        private readonly JobsRoleFixture _jobs;
        private readonly PackagingRoleFixture _packaging;

        public PackagingRoleTests(JobsRoleFixture jobs, PackagingRoleFixture packaging)
        {
            _jobs = jobs;
            _packaging = packaging;
        }

        /// <summary>
        /// Takes the work message of type T for the job. The queue is named by the type, e.g.
        /// AcquisitionMessage reads "acquisitionmessage"; the predicate decrypts and parses each
        /// candidate to compare its JobId, and the chosen text is decrypted again for the result.
        /// </summary>
        private static T TakeWork<T>(Guid jobId) where T : IHaveBasicJobProperties
        {
            T Read(string text)
            {
                // Text that fails to decrypt or parse yields default(T), so the null-conditional
                // in the predicate treats it as another job's message instead of throwing.
                try { return JsonConvert.DeserializeObject<T>(Encryption.Decrypt(text)); }
                catch (Exception) { return default(T); }
            }

            return Read(StorageQueues.Take(typeof(T).Name.ToLowerInvariant(), m => Read(m)?.JobId == jobId));
        }

        /// <summary>
        /// Events are read as JSON without decryption, so a substring check on the job id finds the
        /// job's event; 180 is passed as Take's limit.
        /// </summary>
        private static JObject TakeEvent(string queue, Guid jobId) =>
            JObject.Parse(StorageQueues.Take(queue, m => m.Contains(jobId.ToString()), 180));

        /// <summary>
        /// Submits the job and plays the workers until the saga queues the packaging message.
        /// The audio streams are the source's; the encoded files are English and German.
        /// </summary>
        private SubmitJob RunUpToPackaging(ContentLocationSettings publishing, Guid? keyId, byte[] contentKey, params string[] sourceAudioLanguages)
        {
            // A small text blob at source/clip.mp4, under the location that the job names as
            // ContentAcquisition.
            var source = Storage.CreateCloudBlobClient().GetContainerReference(Container);
            source.CreateIfNotExists();
            source.GetBlockBlobReference("source/clip.mp4").UploadText("clip");
            // A DASH job with one 300 kbps 320x180 representation; KeyId and the base64 content
            // key are set only when the caller passes them.
            var job = new SubmitJob
            {
                JobId = Guid.NewGuid(),
                TenantId = "packagingtenant",
                MessagePublishers = new List<IMessagePublisherSettings>
                {
                    new AzureStorageQueueMessagePublisherSettings { Connection = StorageQueues.Connection, Format = MessagePublishingFormat.Json }
                },
                ContentAcquisition = BlobLocation("source"),
                ContentPreProcessing = new ContentPreProcessingSettings(),
                ContentProcessing = new ContentProcessingSettings
                {
                    OutputFormat = OutputFormat.Dash,
                    VideoRepresentations = new List<VideoRepresentation> { new VideoRepresentation { BitrateInKbps = 300, Width = 320, Height = 180, TimeFactor = 1 } },
                    KeyId = keyId,
                    Base64ContentKey = contentKey == null ? null : Convert.ToBase64String(contentKey)
                },
                ContentPublishing = publishing
            };
            // Waiting for the AcquisitionMessage means pre-processing is published only after the
            // saga has asked for acquisition.
            _jobs.Bus.Send(job);
            TakeWork<AcquisitionMessage>(job.JobId);

            AlsavexConfigurationManager.Strategy = new ConfigFileConfigurationStrategy();
            var blobs = new AzureBlobStorageClient(StorageQueues.Connection, AzureBlobEncryptionFactory.Internal());
            // Uploads a file from Media to the given blob, blocks on the task and returns the
            // target, so each call can be used inline in an initializer or a Select.
            BlobFileLocation Upload(BlobFileLocation target, string file)
            {
                using (var stream = File.OpenRead(Path.Combine(_packaging.Media, file)))
                    blobs.UploadFile(target, stream, ProcessingToken.None).Wait();
                return target;
            }

            // The subtitle goes into the job's prepared folder under the tenant, where the
            // pre-processed event points to it.
            var subtitle = Upload(new BlobFileLocation(job.TenantId, "Text-en.mp4", job.JobId.ToString(), Const.BlobPreparedFolder), "Text-en.mp4");
            _jobs.Bus.Publish<IContentPreProcessed>(e =>
            {
                e.SetBasicJobProperties(job);
                e.VideoStream = new BlobStream<VideoStreamInfo>
                {
                    Blob = new BlobFileLocation(job.TenantId, "video.mp4", job.JobId.ToString(), Const.BlobPreparedFolder),
                    StreamInfo = new VideoStreamInfo { Width = 320, Height = 180, Framerate = 25, SampleAspectRatio = 1, Duration = TimeSpan.FromSeconds(6) }
                };
                // One audio stream for each source language, e.g. "en", "de" gives Audio-en.wav
                // and Audio-de.wav, each 2-channel, 44.1 kHz and 6 s long; the package must cover
                // these languages.
                e.AudioStreams = sourceAudioLanguages.Select(language => new BlobStream<AudioStreamInfo>
                {
                    Blob = new BlobFileLocation(job.TenantId, $"Audio-{language}.wav", job.JobId.ToString(), Const.BlobPreparedFolder),
                    StreamInfo = new AudioStreamInfo { Language = language, ChannelCount = 2, SamplingRate = 44100, Duration = TimeSpan.FromSeconds(6) }
                }).ToList();
                e.SubtitleStreams = new List<BlobStream<SubtitleStreamInfo>>
                {
                    new BlobStream<SubtitleStreamInfo> { Blob = subtitle, StreamInfo = new SubtitleStreamInfo { Language = "en" } }
                };
            });

            // Pre-processing makes the saga queue a video and an audio encoding message, which
            // give the target locations to upload into.
            var video = TakeWork<VideoEncodingMessage>(job.JobId);
            var audio = TakeWork<AudioEncodingMessage>(job.JobId);
            // Named video-300k.mp4 after the single 300 kbps representation.
            var encodedVideo = Upload(new BlobFileLocation(video.TargetLocation, "video-300k.mp4"), "video.mp4");
            // The encoded audio is always English then German, matched by position to the
            // message's streams: "en" goes to Streams[0] and "de" to Streams[1]. With source
            // languages "en", "fr", the package holds no French audio, and the final-error test
            // relies on this.
            var encodedAudio = new[] { "en", "de" }.Select((language, i) => new EncodedFile
            {
                BlobFile = Upload(audio.Streams[i].TargetFile, $"audio-{language}.mp4"), Language = language
            }).ToList();
            _jobs.Bus.Publish<IVideoStreamsEncoded>(e =>
            {
                e.SetBasicJobProperties(job);
                // The video result carries the EncodingId from the video encoding message taken
                // above.
                e.EncodingId = video.EncodingId;
                e.EncodedFiles = new List<BlobFileLocation> { encodedVideo };
            });
            _jobs.Bus.Publish<IAudioStreamsEncoded>(e =>
            {
                e.SetBasicJobProperties(job);
                e.EncodedFiles = encodedAudio;
            });
            return job;
        }

        private static ContentLocationSettings BlobLocation(string folder) => new ContentLocationSettings
        {
            Provider = StorageProvider.AzureBlob,
            UriPath = $"https://{Account}.blob.core.windows.net/{Container}/{folder}",
            CredentialsName = Account,
            CredentialsSecret = AccountKey
        };

        private static void AssertEveryStreamWithItsLanguage(XDocument manifest)
        {
            // Groups the manifest's AdaptationSets by contentType into their lang values, matching
            // local names so that the MPD namespace does not matter.
            var sets = manifest.Descendants().Where(e => e.Name.LocalName == "AdaptationSet").ToLookup(set => (string)set.Attribute("contentType"), set => (string)set.Attribute("lang"));
            // Exactly one video set, audio in eng and ger in any order because they are sorted
            // first, and a single eng text set.
            Assert.Single(sets["video"]);
            Assert.Equal(new[] { "eng", "ger" }, sets["audio"].OrderBy(language => language));
            Assert.Equal(new[] { "eng" }, sets["text"]);
        }

        /// <summary>
        /// Lists every ContentProtection schemeIdUri, lowercased and joined with spaces; a manifest
        /// without protection gives "".
        /// </summary>
        private static string DrmSystems(XDocument manifest) => string.Join(" ",
            manifest.Descendants().Where(e => e.Name.LocalName == "ContentProtection").Select(e => ((string)e.Attribute("schemeIdUri")).ToLowerInvariant()));

        [Fact]
        public void AJobWithoutAKeyIsPackagedWithEveryStreamAndLanguageAndPublishedToFtps()
        {
            // A new folder for each run, so the file count below sees only this job's output.
            var folder = "pub-" + Guid.NewGuid().ToString("N");
            // An FTPS target on the local server, no key, and source audio in the same languages
            // as the encoded files.
            var job = RunUpToPackaging(new ContentLocationSettings
            {
                Provider = StorageProvider.Ftps, UriPath = $"ftps://127.0.0.1:9990/{folder}", CredentialsName = "alsavexftp", CredentialsSecret = "alsavexftp"
            }, null, null, "en", "de");

            // Events are taken in order: packaged, published, then job success, whose manifest
            // name must equal the packaged one.
            var packaged = TakeEvent("contentpackagedqueue", job.JobId);
            var published = TakeEvent("contentpublishedqueue", job.JobId);
            Assert.Equal((string)packaged["ManifestFileName"], (string)TakeEvent("jobsuccessqueue", job.JobId)["ManifestFileName"]);
            // For FTPS the published path is the bare folder; the blob test expects the container
            // in front of it.
            Assert.Equal(folder, (string)published["RelativePublishStoragePath"]);

            // The FTPS root is a local directory, so the manifest is read from disk.
            var manifest = XDocument.Load(Path.Combine(FileClientTests.FtpRoot, folder, (string)packaged["ManifestFileName"]));
            AssertEveryStreamWithItsLanguage(manifest);
            Assert.Equal("", DrmSystems(manifest));
            // The folder must hold exactly as many files as the published event reports.
            Assert.Equal((int)published["FileCount"], Directory.GetFiles(Path.Combine(FileClientTests.FtpRoot, folder)).Length);
            // The streams downloaded for packaging are cleaned up with the job's other folders.
            var downloaded = Path.Combine(Path.GetTempPath(), job.TenantId, job.JobId.ToString(), "package-downloaded");
            // Polls up to 40 times 250 ms, about 10 s, as the folder can still be there when the
            // success event is taken.
            for (var i = 0; i < 40 && Directory.Exists(downloaded); i++) Thread.Sleep(250);
            Assert.False(Directory.Exists(downloaded));
        }

        [Fact]
        public void AJobWithAKeyIsEncryptedWithPlayReadyAndWidevineHeadersAndPublishedToBlob()
        {
            var keyId = Guid.NewGuid();
            var folder = "pub-" + Guid.NewGuid().ToString("N");
            // A random key id and a 16-byte key holding the bytes 1 to 16.
            var job = RunUpToPackaging(BlobLocation(folder), keyId, Enumerable.Range(1, 16).Select(i => (byte)i).ToArray(), "en", "de");

            // The protected event must carry the submitted key id.
            Assert.Equal(keyId, (Guid)TakeEvent("contentprotectedqueue", job.JobId)["KeyId"]);
            var packaged = TakeEvent("contentpackagedqueue", job.JobId);
            // The blob publish path is container/folder, e.g. packaging-tests/pub-….
            Assert.Equal($"{Container}/{folder}", (string)TakeEvent("contentpublishedqueue", job.JobId)["RelativePublishStoragePath"]);
            TakeEvent("jobsuccessqueue", job.JobId);

            var manifest = XDocument.Load(Storage.CreateCloudBlobClient().GetContainerReference(Container)
                .GetBlockBlobReference($"{folder}/{packaged["ManifestFileName"]}").OpenRead());
            AssertEveryStreamWithItsLanguage(manifest);
            // Both DRM system ids must be among the manifest's schemes.
            Assert.Contains("9a04f079-9840-4286-ab92-e65be0885f95", DrmSystems(manifest));
            Assert.Contains("edef8ba9-79d6-4ace-a3c8-27dcd51d21ed", DrmSystems(manifest));
            // The ContentProtection whose scheme contains edef8ba9 holds base64 text. Decoded and
            // written as lowercase hex without dashes, it must end with the key id in the same
            // 32-digit form.
            var widevine = manifest.Descendants().First(e => e.Name.LocalName == "ContentProtection" && ((string)e.Attribute("schemeIdUri")).Contains("edef8ba9"));
            Assert.EndsWith(keyId.ToString("N"), BitConverter.ToString(Convert.FromBase64String(widevine.Value.Trim())).Replace("-", "").ToLowerInvariant());
        }

        [Fact]
        public void APackageLackingASourceAudioLanguageEndsInTheFinalError()
        {
            // The source audio is English and French, but the encoded files are English and
            // German, so the job must end in the final error, with "fr" in its message.
            var job = RunUpToPackaging(BlobLocation("pub-" + Guid.NewGuid().ToString("N")), null, null, "en", "fr");

            Assert.Contains("fr", (string)TakeEvent("finalerrorqueue", job.JobId)["ExceptionMessage"]);
        }
    }
}
