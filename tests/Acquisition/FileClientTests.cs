/*
 * Tests the FTPS, blob and fasp source clients against servers on this machine, each download
 * going into a fresh temp folder per test. Content encrypted by Encrypt with the fixed Key and Iv
 * must come back as the original bytes when a client gets matching CryptoSettings. Other tests
 * cover FTPS writes and deletes, fasp validation and timeout, and the bridge from Rebex logging to
 * the warnings dispatcher. Key, Iv, Encrypt and FtpRoot are also used by the acquisition role
 * tests to stage sources.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.WindowsAzure.Storage;
using Alsavex.Core.Encryption;
using Alsavex.Core.Events;
using Alsavex.Core.FileStorage;
using Alsavex.Core.Processing;
using Alsavex.Infrastructure.Aspera;
using Alsavex.Infrastructure.Blob;
using Alsavex.Infrastructure.Events;
using Alsavex.Infrastructure.Ftp;
using Alsavex.Infrastructure.LocalStorage;
using Xunit;
using LogLevel = Rebex.LogLevel;

namespace Alsavex.Tests.Acquisition
{
    /// <summary>
    /// The source clients against this machine's servers: vsftpd from scripts/start-ftps, Azurite,
    /// and the Aspera stand-in's folder.
    /// </summary>
    public class FileClientTests
    {
        /// <summary>
        /// 32 bytes (1, 2, …, 32), the AES-256 key size; the IV below is 16 bytes (3, 6, …, 48).
        /// </summary>
        internal static readonly byte[] Key = Enumerable.Range(1, 32).Select(i => (byte) i).ToArray();
        internal static readonly byte[] Iv = Enumerable.Range(1, 16).Select(i => (byte) (i * 3)).ToArray();
        /// <summary>
        /// xUnit creates a class instance for each test, so each test downloads into its own
        /// folder.
        /// </summary>
        private readonly DirectoryInfo _target = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "acq-" + Guid.NewGuid().ToString("N")));
        private readonly LocalStorageClient _local = new LocalStorageClient(Path.GetTempPath());

        /// <summary>
        /// Walks up from the output folder until it finds Alsavex.sln; if the file system root is
        /// passed without finding it, dir becomes null and dir.FullName throws a
        /// NullReferenceException.
        /// </summary>
        internal static string RepositoryRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Alsavex.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        /// The folder the local FTPS server serves, so tests can stage files and read uploads
        /// directly on disk.
        /// </summary>
        internal static string FtpRoot => Path.Combine(RepositoryRoot(), ".run", "ftps", "root");

        internal static byte[] Encrypt(byte[] plain)
        {
            using (var output = new MemoryStream())
            {
                // Wait blocks on the asynchronous encryption, so output is complete before ToArray
                // runs.
                new KeyIvCryptoService(Key, Iv).EncryptStream(new MemoryStream(plain), output, ProcessingToken.None).Wait();
                return output.ToArray();
            }
        }

        /// <summary>
        /// Paths may include subfolders, such as "sub/other.mp4"; each file's parent folder is
        /// created before it is written.
        /// </summary>
        private static string StageFtpFolder(params (string path, byte[] content)[] files)
        {
            var folder = "src-" + Guid.NewGuid().ToString("N");
            foreach (var file in files)
            {
                var path = Path.Combine(FtpRoot, folder, file.path);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, file.content);
            }

            return folder;
        }

        private List<FileInfo> Download(IExternalFilesClient client)
        {
            // The client is disposed after the download; the progress callback ignores its
            // arguments.
            using (client)
                return client.DownloadEverything(_target, _local, (p, n) => { }, ProcessingToken.None);
        }

        [Fact]
        public void AnImplicitFtpsFolderGivesItsDirectFilesDecryptedExceptTextAndLogFiles()
        {
            var video = Encoding.ASCII.GetBytes("video bytes that were encrypted");
            // A direct encrypted file, a direct plain text file and a nested file; the nested one
            // must not be downloaded.
            var folder = StageFtpFolder(("movie.mp4", Encrypt(video)), ("notes.txt", Encoding.ASCII.GetBytes("plain")), ("sub/other.mp4", video));

            var files = Download(new FtpsClient(new Uri($"ftps://127.0.0.1:9990/{folder}/"), "alsavexftp", "alsavexftp", new CryptoSettings(Key, Iv)));

            // Only the two direct files come back, so subfolders are not followed.
            Assert.Equal(new[] {"movie.mp4", "notes.txt"}, files.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(video, File.ReadAllBytes(files.Single(f => f.Name == "movie.mp4").FullName));
            // notes.txt comes back unchanged, which shows that text files are not decrypted.
            Assert.Equal("plain", File.ReadAllText(files.Single(f => f.Name == "notes.txt").FullName));
        }

        [Fact]
        public void AnExplicitFtpsPathNamesOneFileAndAMissingPathFailsValidation()
        {
            var folder = StageFtpFolder(("a b.wav", new byte[70000]), ("other.wav", new byte[1]));

            // The space in the file name is escaped as %20 in the URI and must come back as a
            // local file named "a b.wav".
            var files = Download(new FtpsClient(new Uri($"ftpes://127.0.0.1:2121/{folder}/a%20b.wav"), "alsavexftp", "alsavexftp"));

            Assert.Equal(70000, files.Single(f => f.Name == "a b.wav").Length);
            using (var client = new FtpsClient(new Uri($"ftpes://127.0.0.1:2121/{folder}/missing.wav"), "alsavexftp", "alsavexftp"))
                Assert.Throws<IOException>(() => client.ValidateConnectivityAndDownloadability(true));
        }

        [Fact]
        public void FtpsCreatesUploadsWritesAppendsAndCleansUpAFolderKeepingTheExcludedEndings()
        {
            var folder = "pub-" + Guid.NewGuid().ToString("N");
            var local = Path.GetTempFileName();
            File.WriteAllBytes(local, new byte[300000]);
            using (var client = new FtpsClient(new Uri("ftps://127.0.0.1:9990/"), "alsavexftp", "alsavexftp"))
            {
                client.CreateDirectory(folder);
                // 300000 zero bytes are uploaded under a new name, then compared by size on the
                // server's disk.
                client.UploadFile(new FileInfo(local), folder, "manifest.mpd", ProcessingToken.None);
                Assert.Equal(300000, new FileInfo(Path.Combine(FtpRoot, folder, "manifest.mpd")).Length);
                client.WriteFile($"{folder}/events.log", "first;", ProcessingToken.None);
                client.AppendToFile($"{folder}/events.log", "second", ProcessingToken.None);
                // .txt and .log are the endings to keep, so manifest.mpd is deleted and events.log
                // remains.
                client.DeleteFilesInDirectory(folder, new[] {".txt", ".log"});
            }

            Assert.Equal(new[] {"events.log"}, Directory.GetFiles(Path.Combine(FtpRoot, folder)).Select(Path.GetFileName));
            // A leading byte order mark is dropped before comparing, so the check holds whether or
            // not the write adds one.
            Assert.Equal("first;second", File.ReadAllText(Path.Combine(FtpRoot, folder, "events.log")).TrimStart('\uFEFF'));
        }

        [Fact]
        public void TheFtpsLogWriterPassesWarningsFromItsSenderAndNoDebugBelowItsLevel()
        {
            var sender = new object();
            var seen = new List<(object sender, string message)>();
            EventHandler<IWarningMessageEventArgs> handler = (s, e) => seen.Add((s, e.Message));
            // The dispatcher is a shared instance; the finally block removes the handler so later
            // tests do not feed this list.
            WarningsDispatcher.Instance.OnWarningMessage += handler;
            try
            {
                var writer = new RebexLogToWarningsWriter(sender, LogLevel.Warning);
                // The writer's level is Warning, so this Debug line must be dropped and the
                // Warning line passed on with the writer's sender.
                writer.Write(LogLevel.Debug, typeof(object), 1, "FTP", "ftp debug line");
                writer.Write(LogLevel.Warning, typeof(object), 1, "FTP", "ftp warning line");
            }
            finally
            {
                WarningsDispatcher.Instance.OnWarningMessage -= handler;
            }

            // Only messages starting with "ftp " are compared, which ignores warnings other code
            // raises while the handler is attached.
            Assert.Equal(new[] {(sender, "ftp warning line")}, seen.Where(w => w.message.StartsWith("ftp ")));
        }

        [Fact]
        public void AnExternalBlobFolderOnTheEmulatorGivesItsDirectFilesDecrypted()
        {
            var container = CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient().GetContainerReference("src-" + Guid.NewGuid().ToString("N"));
            container.CreateIfNotExists();
            var video = Encoding.ASCII.GetBytes("blob video");
            var encrypted = Encrypt(video);
            container.GetBlockBlobReference("job/movie one.mp4").UploadFromByteArray(encrypted, 0, encrypted.Length);
            // A blob one level deeper than the source folder, which must be skipped.
            container.GetBlockBlobReference("job/nested/skipped.mp4").UploadText("x");

            // The account name and key are the emulator's; ExternalBlobEndpoint (App.config) points it at 127.0.0.1.
            var account = CloudStorageAccount.DevelopmentStorageAccount.Credentials;
            var client = new AzureBlobExternalFilesClient(new Uri($"https://{account.AccountName}.blob.core.windows.net/{container.Name}/job/"),
                account.AccountName, account.ExportBase64EncodedKey(), new CryptoSettings(Key, Iv));
            client.ValidateConnectivityAndDownloadability(true);
            var files = Download(client);

            // A single file, decrypted, with the space in "movie one.mp4" kept.
            Assert.Equal(video, File.ReadAllBytes(files.Single().FullName));
            Assert.Equal("movie one.mp4", files.Single().Name);
        }

        [Fact]
        public void AnAsperaSourceWithoutAPortDownloadsAFolderRecursivelyAndReportsAMissingPath()
        {
            var root = Path.Combine(Path.GetTempPath(), "aspera-" + Guid.NewGuid().ToString("N"));
            // The layout the fasp server reads: a password file for the user "alsavex" and that
            // user's folder holding media/movie.mp4 and media/extra/en.srt.
            Directory.CreateDirectory(Path.Combine(root, "alsavex", "media", "extra"));
            File.WriteAllText(Path.Combine(root, "alsavex.password"), "secret");
            File.WriteAllBytes(Path.Combine(root, "alsavex", "media", "movie.mp4"), new byte[600000]);
            File.WriteAllText(Path.Combine(root, "alsavex", "media", "extra", "en.srt"), "1");
            Environment.SetEnvironmentVariable("ASPERA_SERVER_ROOT", root);

            var files = Download(new AsperaFaspExternalFilesClient(new Uri("fasp://127.0.0.1/media/"), "alsavex", "secret"));

            // en.srt comes from the extra subfolder, so this client follows subfolders, unlike the
            // FTPS and blob clients.
            Assert.Equal(new[] {"en.srt", "movie.mp4"}, files.Select(f => f.Name).OrderBy(n => n));
            Assert.All(files, f => Assert.True(f.Exists && f.FullName.StartsWith(_target.FullName)));
            new AsperaFaspExternalFilesClient(new Uri("fasp://127.0.0.1/media/"), "alsavex", "secret").ValidateConnectivityAndDownloadability(true);
            // A missing path throws an IOException; the wrong password below only has to throw
            // some exception.
            Assert.Throws<IOException>(() => new AsperaFaspExternalFilesClient(new Uri("fasp://127.0.0.1/missing/"), "alsavex", "secret").ValidateConnectivityAndDownloadability(true));
            Assert.ThrowsAny<Exception>(() => new AsperaFaspExternalFilesClient(new Uri("fasp://127.0.0.1/media/"), "alsavex", "wrong").ValidateConnectivityAndDownloadability(false));
        }

        [Fact]
        public void AnAsperaConnectivityCheckWhoseServerAnswersAfterTheTenSecondLimitFails()
        {
            var root = Path.Combine(Path.GetTempPath(), "aspera-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "alsavex", "media"));
            // The login answers late: the stand-in reads the password from a pipe written 11 s from now.
            var password = Path.Combine(root, "alsavex.password");
            // A named pipe in place of the password file: opening it for reading blocks until a
            // writer opens it, which the shell does 11 seconds later.
            Process.Start("mkfifo", password).WaitForExit();
            Process.Start("sh", $"-c \"sleep 11; echo secret > {password}\"");
            Environment.SetEnvironmentVariable("ASPERA_SERVER_ROOT", root);

            // The check must give up before the password arrives and report a timeout in its
            // message.
            var error = Assert.ThrowsAny<Exception>(() => new AsperaFaspExternalFilesClient(new Uri("fasp://127.0.0.1/media/"), "alsavex", "secret").ValidateConnectivityAndDownloadability(false));
            Assert.Contains("timed out", error.Message);
        }
    }
}
