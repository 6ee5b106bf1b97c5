/*
 * Runs the EncryptionTools window's jobs against local resources. It decrypts the form's built-in
 * sample message and an audit queue message through the form's private DecryptMessage. It drives
 * the Next button's delete prompt on a virtual display. It round-trips content keys through RSA
 * and CPIX with the development certificates, and fetches a CPIX document from a KeyServer host on
 * a free loopback port. Static fields find the solution root once and load the certificates and
 * Rijndael key the tests share. MainForm's private members are reached by reflection, so renaming
 * one breaks these tests at run time rather than at compile time.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Alsavex.Core.Encryption;
using Calsato.Security.Containers;
using EncryptionTools;
using KeyServer;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Xunit;

namespace Alsavex.Tests.EncryptionTools
{
    /// <summary>
    /// The jobs of the EncryptionTools window, joined as MainForm joins them, with the
    /// development certificates of Files/ that the dialogs would hand in.
    /// </summary>
    public class EncryptionToolsTests
    {
        /// <summary>
        /// Static initializers run in textual order, so Root must stay above the certificate fields
        /// that combine paths with it; placed below them, it would still be null when they run.
        /// </summary>
        private static readonly string Root = FindRoot();
        /// <summary>
        /// Read from the test assembly's configuration under RijndaelEncryptionKey; the form's
        /// stored sample message must have been encrypted with this same key for the first test to
        /// pass.
        /// </summary>
        private static readonly string Key = ConfigurationManager.AppSettings["RijndaelEncryptionKey"];
        private static readonly X509Certificate2 ServiceCer = new X509Certificate2(Path.Combine(Root, "Files", "alsavex-service.cer"));
        /// <summary>
        /// ServiceCer and ServicePfx are one pair: content keys are encrypted to the public
        /// certificate and recovered with this file, which must hold the matching private key.
        /// </summary>
        private static readonly X509Certificate2 ServicePfx = new X509Certificate2(Path.Combine(Root, "Files", "alsavex-service.pfx"), string.Empty, X509KeyStorageFlags.Exportable);
        /// <summary>
        /// Signs CPIX documents in the round-trip test; the key server test hands the same file to
        /// the host by path instead.
        /// </summary>
        private static readonly X509Certificate2 SigningPfx = new X509Certificate2(Path.Combine(Root, "Files", "tenant-trusted-signing.pfx"), string.Empty, X509KeyStorageFlags.Exportable);

        [Fact]
        public void TheSampleMessageIsDecrypted()
        {
            // The designer keeps the text box's default text in the form's resources, and that
            // encrypted default is read here, so changing the resource changes what this test
            // decrypts.
            var sample = new ComponentResourceManager(typeof(MainForm)).GetString("manualEncryptedMessageTextBox.Text");

            // The decrypted JSON comes back reformatted with a space after each colon, which is
            // why the expected fragment has one.
            Assert.Contains("\"ExternalId\": \"sample-movie-001\"", DecryptMessage(Key, sample));
        }

        [Fact]
        public void AuditMessagesAreShownWithTheirBodyDecrypted()
        {
            var encryption = new RijndaelStringEncryptionService(Key);
            // The body is built as the audit queue holds it: a byte-order mark, then JSON whose
            // string values are each encrypted on their own; the password holds a CRLF to check
            // how multi-line values are shown.
            var body = "\uFEFF{\"JobId\":\"" + encryption.Encrypt("job-1") + "\",\"Settings\":{\"Password\":\"" + encryption.Encrypt("pw\r\nline") + "\"}}";
            // The envelope carries the body as Base64 of its UTF-8 bytes, so DecryptMessage has to
            // unwrap this layer and pass the mark before it reaches the encrypted values.
            var envelope = "{\"Id\":\"1\",\"Body\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(body)) + "\"}";
            // A GUID-named queue in the storage emulator keeps concurrent runs apart; the "N"
            // format gives 32 lowercase hex digits, which keeps the name within queue naming
            // rules.
            var queue = CloudStorageAccount.Parse("UseDevelopmentStorage=true").CreateCloudQueueClient().GetQueueReference("audit-" + Guid.NewGuid().ToString("N"));
            queue.CreateIfNotExists();
            try
            {
                queue.AddMessage(new CloudQueueMessage(envelope));
                // Peeking leaves the message on the queue, and with one message in it, Last
                // returns that message.
                var shown = DecryptMessage(Key, queue.PeekMessages(1).Last().AsString);

                Assert.Contains("\"JobId\": \"job-1\"", shown);
                // A value with a line break is expected to be shown as a JSON array of its lines,
                // here ["pw", "line"], with any whitespace between the items.
                Assert.Matches("\"Password\": \\[\\s*\"pw\",\\s*\"line\"\\s*\\]", shown);
            }
            finally
            {
                // Runs even when an assertion fails, so no audit queue outlives the test.
                queue.DeleteIfExists();
            }
        }

        [Fact]
        public void AnsweringNoAtThe33rdAuditMessageStaysAtThe32nd()
        {
            // The window needs a display: a virtual one, stopped at the end.
            var xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
            // With -displayfd 1, Xvfb writes the display number it picked to stdout once it is
            // ready, so reading that line both waits for the server and gives, say, "99" for
            // DISPLAY ":99".
            Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            var queue = CloudStorageAccount.Parse("UseDevelopmentStorage=true").CreateCloudQueueClient().GetQueueReference("audit-" + Guid.NewGuid().ToString("N"));
            var prompted = false;
            // A Windows Forms timer ticks through the UI thread's message loop, which keeps
            // running inside the modal prompt, so this handler can answer the prompt that the
            // synchronous click opens.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // ToList copies the matching forms first, because setting DialogResult closes a
                // modal form and changes Application.OpenForms while it is being enumerated.
                foreach (var prompt in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Maximum messages reached").ToList())
                {
                    prompted = true;
                    // Setting DialogResult on a modal form ends its ShowDialog with that value, as
                    // if No had been clicked.
                    prompt.DialogResult = DialogResult.No;
                }
            };
            try
            {
                queue.CreateIfNotExists();
                using (var form = new MainForm())
                {
                    // As after Connect and 31 clicks on Next; the 32nd click asks to delete.
                    const BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
                    // GetField returns null for a name MainForm does not have, and SetValue on
                    // that null throws, so these strings must track the form's private fields.
                    typeof(MainForm).GetField("_auditQueue", field).SetValue(form, queue);
                    typeof(MainForm).GetField("_messageIndex", field).SetValue(form, 31);
                    timer.Start();
                    // The handler is invoked directly with a null sender and runs on this thread,
                    // so the assertions below see the state it leaves once the prompt has been
                    // answered.
                    typeof(MainForm).GetMethod("nextMessageButton_Click", field).Invoke(form, new object[] { null, EventArgs.Empty });

                    Assert.True(prompted);
                    // Answering No leaves the index at 31, and since the queue was created empty
                    // the text box shows "no message found".
                    Assert.Equal(31, typeof(MainForm).GetField("_messageIndex", field).GetValue(form));
                    Assert.Equal("no message found", ((TextBox)typeof(MainForm).GetField("connectedDecryptedMessageTextBox", field).GetValue(form)).Text);
                }
            }
            finally
            {
                timer.Dispose();
                queue.DeleteIfExists();
                // Waiting after Kill ensures the X server has exited before another test may start
                // one.
                xvfb.Kill();
                xvfb.WaitForExit();
            }
        }

        [Fact]
        public void TheDevelopmentCertificatesProtectKeysAndCarryCpix()
        {
            var keyId = Guid.NewGuid();
            var contentKey = AesContentKey.Generate(keyId, new byte[30]).Key;

            // "Protected Key", "test certificate" and "Encrypt Credentials": CER encrypts, PFX decrypts.
            var rsa = new RsaCryptographicService(new FileLocator(ServiceCer, ServicePfx));
            Assert.Equal(contentKey, rsa.Decrypt(rsa.Encrypt(contentKey)));

            // "CPIX document": encrypted to the service CER and signed with the tenant-trusted PFX.
            var container = new ContentKeyContainer();
            container.ContentKeys.Add(new ContentKey { Id = keyId, Data = contentKey });
            // ToCpix is given the recipient certificate and the signing certificate; FromCpix
            // needs the recipient's private key to recover the key data.
            var read = ContentKeyContainer.FromCpix(container.ToCpix(ServiceCer, SigningPfx), ServicePfx);
            // Single also checks that exactly one key with this id came back.
            Assert.Equal(contentKey, read.ContentKeys.Single(k => k.Id == keyId).Data);
        }

        [Fact]
        public async Task TheKeyServerAnswersCpixWithAKeyDerivedFromTheSeed()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped at once so the key
            // server can bind it, which leaves a short window in which another process could take
            // it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/api/";
            listener.Stop();
            var seedsFile = Path.Combine(Root, "stubs", "KeyServer", "keyseeds.txt");
            // The first line not starting with "#" is split on spaces; fields 0 to 2 are passed to
            // GetCpixDocument below and field 3 is Base64 seed bytes.
            var seed = File.ReadAllLines(seedsFile).First(l => !l.StartsWith("#")).Split(' ');
            var service = new KeyServerService();

            using (var server = new KeyServerHost(url, seedsFile, Path.Combine(Root, "Files", "tenant-trusted-signing.pfx")))
            {
                server.Start();
                // The good request uses the URL without its trailing slash; the failing request
                // below passes it with the slash.
                var cpix = await service.GetCpixDocument(url.TrimEnd('/'), seed[1], seed[2], seed[0], ServiceCer);
                var key = ContentKeyContainer.FromCpix(cpix, ServicePfx).ContentKeys.Single();

                // The returned key must equal the one derived from the seed bytes and the id the
                // server chose, so the server has to derive keys from the seed.
                Assert.Equal(AesContentKey.Generate(key.Id, Convert.FromBase64String(seed[3])).Key, key.Data);
                // Same request with "wrong" as the third argument; the resulting error message has
                // to mention 401.
                var error = await Assert.ThrowsAnyAsync<Exception>(() => service.GetCpixDocument(url, seed[1], "wrong", seed[0], ServiceCer));
                Assert.Contains("401", error.Message);
            }
        }

        private static string DecryptMessage(string key, string message)
        {
            // The form's own method; it uses no control, so no window is needed.
            var form = FormatterServices.GetUninitializedObject(typeof(MainForm));
            return (string)typeof(MainForm).GetMethod("DecryptMessage", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(form, new object[] { key, message });
        }

        private static string FindRoot()
        {
            // Walks up from the test binaries until a directory holds Alsavex.sln; if none does,
            // dir becomes null and the loop throws.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Alsavex.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        /// Hands the two loaded certificates to RsaCryptographicService: the public one for
        /// encrypting and the one with its private key for decrypting.
        /// </summary>
        private class FileLocator : IX509CertificateLocator
        {
            private readonly X509Certificate2 _cer;
            private readonly X509Certificate2 _pfx;

            public FileLocator(X509Certificate2 cer, X509Certificate2 pfx)
            {
                _cer = cer;
                _pfx = pfx;
            }

            public X509Certificate2 LoadCertificateWithoutPrivateKey() => _cer;
            public X509Certificate2 LoadCertificateWithPrivateKey() => _pfx;
        }
    }
}
