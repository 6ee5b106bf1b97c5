/*
 * Backs a tabbed tool form whose button handlers read text boxes, run a cryptographic or queue
 * operation, and write a Base64 or JSON result back into another box. Decrypting audit messages
 * flows through DecryptMessage, which builds a Rijndael string service from a Base64 key and
 * recursively unpacks the JSON in DeserializeToDictionary. The connected tab uses the same path
 * but gets its messages by peeking an Azure storage queue. The queue reference and a message index
 * are the only state kept between clicks, and ShowMessage needs connectButton_Click to have set
 * the queue first. Content-key handlers derive a key from the Key ID and Base64 seed, then
 * Base64-encode it, RSA-encrypt it with a certificate picked through a file dialog, or wrap it in
 * a CPIX document.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using Calsato.Security.Containers;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using NServiceBus.Config;
using Alsavex.Core.Encryption;
using Alsavex.Core.Extensions;
using Alsavex.Core.Processing;

namespace EncryptionTools
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Set by connectButton_Click and read by ShowMessage; while it is null, ShowMessage reads
        /// nothing and asks the user to connect.
        /// </summary>
        private CloudQueue _auditQueue;

        /// <summary>
        /// Zero-based position of the shown message, counted from the head of the queue.
        /// ShowMessage peeks index+1 messages, shows the last one, and keeps this value below 32.
        /// </summary>
        private int _messageIndex;

        public MainForm()
        {
            // Must run before the assignments below, because the text boxes exist only once
            // InitializeComponent has created them.
            InitializeComponent();

            // Both decrypt tabs start with the same configured key, so a key set here serves the
            // manual and the connected tab alike.
            manualEncryptionKeyTextBox.Text = ConfigurationManager.AppSettings["RijndaelEncryptionKey"];
            connectedEncryptionKeyTextBox.Text = ConfigurationManager.AppSettings["RijndaelEncryptionKey"];
            connectionStringTextBox.Text = ConfigurationManager.AppSettings["ServiceBusConnectionString"];
            // Only the API URL falls back, via ??, to the designer's default text when its setting
            // is absent; the other settings overwrite their boxes unconditionally.
            baseApiUrlTextBox.Text = ConfigurationManager.AppSettings["KeyServerBaseApiUrl"] ?? baseApiUrlTextBox.Text;
        }

        private void DecryptButtonClick(object sender, EventArgs e)
        {
            // Shows the unpacked message as indented JSON in place of the raw ciphertext.
            manualDecryptedMessageTextBox.Text = DecryptMessage(manualEncryptionKeyTextBox.Text,
                manualEncryptedMessageTextBox.Text);
        }

        private void KeyUpEvent(object sender, KeyEventArgs e)
        {
            // Gives the box a Ctrl+A select-all, and Handled marks the key event as consumed.
            if (e.Control && e.KeyCode == Keys.A)
            {
                (sender as TextBox)?.SelectAll();
                e.Handled = true;
            }
        }

        private void connectButton_Click(object sender, EventArgs e)
        {
            // Parse throws on a malformed connection string, and nothing here catches it, so
            // _auditQueue keeps its previous value in that case.
            var storageAccount = CloudStorageAccount.Parse(connectionStringTextBox.Text);
            var queueClient = storageAccount.CreateCloudQueueClient();

            // Only a reference is taken here; the first request to the queue happens when
            // ShowMessage peeks.
            this._auditQueue = queueClient.GetQueueReference("audit");
            // Reconnecting always starts again at the first message.
            this._messageIndex = 0;

            this.ShowMessage();
        }

        private void nextMessageButton_Click(object sender, EventArgs e)
        {
            // No upper bound is applied here; ShowMessage handles the index reaching 32.
            this._messageIndex++;

            this.ShowMessage();
        }

        private void previousMessageButton_Click(object sender, EventArgs e)
        {
            // Clamped so that Previous on the first message shows index 0 again instead of going
            // negative.
            this._messageIndex = Math.Max(0, this._messageIndex - 1);

            this.ShowMessage();
        }

        private void generateRandomKeyButton_Click(object sender, EventArgs e)
        {
            // 32 bytes gives a 256-bit key, which appears as a 44-character Base64 string.
            var randomKey = new byte[32];

#pragma warning disable SCS0005 // Weak random number generator.
            using (var rngCsp = new RNGCryptoServiceProvider())
                rngCsp.GetBytes(randomKey);
#pragma warning restore SCS0005 // Weak random number generator.

            randomKeyTextBox.Text = Convert.ToBase64String(randomKey);
        }

        private void encodeKeyButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Throws FormatException when the Key ID is not a GUID or the seed is not Base64;
                // the catch turns any failure into a single message.
                var contentKey = this.CreateContentKeyFromKeySeed();

                contentKeyResult.Text = Convert.ToBase64String(contentKey);
            }
            catch (Exception)
            {
                MessageBox.Show("Could not create the Base64 encoded content key.");
            }
        }

        private void generateWithKeySeedButton_Click(object sender, EventArgs e)
        {
            try
            {
                var contentKey = this.CreateContentKeyFromKeySeed();

                // The RSA step opens a file dialog to pick the certificate, and the ciphertext is
                // shown as Base64.
                contentKeyResult.Text = this.EncryptWithCertificate(contentKey);
            }
            catch (Exception)
            {
                MessageBox.Show("Could not create the encrypted and Base64 encoded content key.");
            }
        }

        private void testCertificateButton_Click(object sender, EventArgs e)
        {
            try
            {
                var keyId = new Guid(this.keyIdTextBox.Text);
                // Uses a fixed seed instead of the seed text box, so the test depends only on the
                // Key ID and the certificate pair.
                var baseKey = Convert.FromBase64String("8888000000000000000000000000000000000000");
                var contentKey = AesContentKey.Generate(keyId, baseKey).Key;

                MessageBox.Show("First select the CER file.");
                // Encrypt and decrypt each build their own locator, which is why the user picks a
                // file twice: the CER to encrypt, then the PFX to decrypt.
                var encryptedContentKey = this.EncryptWithCertificate(contentKey);

                MessageBox.Show("Now select the PFX file.");
                var rsaCryptographicService = new RsaCryptographicService(new FileDialogX509CertificateLocator());
                var decryptedContentKey = rsaCryptographicService.Decrypt(Convert.FromBase64String(encryptedContentKey));

                // SequenceEqual compares the keys byte by byte; any difference means the PFX did
                // not reverse what the CER encrypted.
                MessageBox.Show(contentKey.SequenceEqual(decryptedContentKey)
                    ? "Success!"
                    : "Failure - original and decrypted key are different!");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failure - something went wrong: " + ex.Message);
            }
        }

        private void generateCpixWithKeySeedButton_Click(object sender, EventArgs e)
        {
            // Derives the same key as the Encoded Key button, after which GenerateBase64Cpix
            // prompts for the two certificates.
            var contentKey = this.CreateContentKeyFromKeySeed();

            this.GenerateBase64Cpix(contentKey);
        }

        private async void generateCpixKeyServerButton_Click(object sender, EventArgs e)
        {
            var certLocator = new FileDialogX509CertificateLocator();
            // If the locator yields null, the handler returns before the label or the result box
            // changes, so the last result stays on screen.
            var cert = certLocator.LoadCertificateWithoutPrivateKey();
            if (cert == null) return;

            this.certThumbprintLabel.Text = cert.Thumbprint;

            try
            {
                var keyServerService = new KeyServerService();
                // Awaited on the UI synchronization context, so the text box write below runs back
                // on the UI thread.
                var doc = await keyServerService.GetCpixDocument(this.baseApiUrlTextBox.Text, this.tenantIdTextBox.Text,
                    this.mgmtKeyTextBox.Text, this.keySeedIdTextBox.Text, cert);
                // The returned document text is UTF-8 encoded and then Base64 encoded, so it can
                // be copied as one string.
                this.keyServerCpixTextBox.Text = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(doc));
            }
            catch (Exception ex)
            {
                // An async void handler's exception would otherwise be lost under Mono.
                MessageBox.Show("Could not get the CPIX document from the key server: " + ex.Message);
            }
        }

        private void protectCredentialsButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The UTF-8 bytes of the text are what get RSA-encrypted, so whoever decrypts them
                // must decode with UTF-8.
                var credentialBytes = System.Text.Encoding.UTF8.GetBytes(this.credentialsTextBox.Text);

                protectedCredentialsResultTextBox.Text = this.EncryptWithCertificate(credentialBytes);
            }
            catch (Exception)
            {
                MessageBox.Show("Could not create the encrypted and Base64 encoded credentials secret.");
            }
        }

        private string DecryptMessage(string key, string encryptedMessage)
        {
            // KeyFormat.Base64 reads the key text as Base64, the same format the Generate Key tab
            // produces.
            var stringEncryptionService = new RijndaelStringEncryptionService(key, KeyFormat.Base64);
            var deserialized = this.DeserializeToDictionary(encryptedMessage, stringEncryptionService);
            // Re-serialising with indentation makes nested bodies and the arrays of split lines
            // readable.
            return Newtonsoft.Json.JsonConvert.SerializeObject(deserialized, Newtonsoft.Json.Formatting.Indented);
        }

        private Dictionary<string,object> DeserializeToDictionary(string message, RijndaelStringEncryptionService service)
        {
            // Removes wrapping quotes and any prefix before the first brace.
            message = NormalizeString(message);

            // Text without a brace is taken as encrypted as a whole and decrypted first; text with
            // a brace is handled field by field.
            if (!message.Contains("{"))
            {
                message = service.Decrypt(message);
            }

            var sourceDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(message);

            var deserializedMessage = new Dictionary<string, object>();

            foreach (var prop in sourceDictionary)
            {
                // A non-empty string Body is Base64-decoded, or kept as it is when it is not
                // Base64, and then recursed into, so a body that is itself encrypted or JSON is
                // unpacked as well.
                if (prop.Key == "Body" 
                    && prop.Value as string != null
                    && !string.IsNullOrEmpty(prop.Value as string))
                {
                    var deserializedBody = Base64Decode((string)prop.Value);
                    deserializedMessage.Add(prop.Key, DeserializeToDictionary(deserializedBody, service));
                }
                else if (prop.Value is Newtonsoft.Json.Linq.JObject)
                {
                    // Nested JSON objects recurse through their JSON text; arrays and numbers are
                    // not strings, so they fall through to the last branch unchanged.
                    deserializedMessage.Add(prop.Key, DeserializeToDictionary(prop.Value.ToString(), service));
                }
                else
                {
                    var stringValue = prop.Value as string;
                    if (stringValue != null)
                    {
                        try
                        {
                            // Every string is tried as ciphertext; when that fails the plain value
                            // stays, so encrypted and clear fields both display.
                            stringValue = service.Decrypt(stringValue);
                        }
                        catch (Exception)
                        {
                            // property was not encrypted
                        }

                        // Break string values on new lines into a string array.
                        if (stringValue.Contains("\n"))
                        {
                            // Example: "a\r\nb\rc" becomes ["a","b","c"], because CRLF and then
                            // lone CR are turned into LF before splitting. A value with lone CRs
                            // only fails the \n check and stays one string.
                            deserializedMessage.Add(prop.Key,
                                stringValue.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'));
                        }
                        else
                        {
                            deserializedMessage.Add(prop.Key, stringValue);
                        }
                    }
                    else
                    {
                        deserializedMessage.Add(prop.Key, prop.Value);
                    }
                }
            }

            return deserializedMessage;
        }

        private static string NormalizeString(string message)
        {
            // Example: the quoted text "abc{"k":1}" loses its outer quotes, and the brace at index
            // 3 then cuts it down to {"k":1}. An index of 0, or -1 when there is no brace, leaves
            // the text unchanged.
            message = message.Trim().Trim('"');

            if (message.IndexOf("{", StringComparison.Ordinal) > 0)
            {
                message = message.Substring(message.IndexOf("{", StringComparison.Ordinal));
            }
            return message;
        }

        private static string Base64Decode(string base64EncodedData)
        {
            try
            {
                // Any failure while decoding returns the input string unchanged, so callers get
                // either decoded text or the original.
                var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
                return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch (Exception)
            {
                // MessageProperty was not Base64 encoded
                return base64EncodedData;
            }
        }

        private void ShowMessage()
        {
            if (this._auditQueue == null)
            {
                MessageBox.Show("Please connect first!");
                return;
            }

            // A peek reaches at most 32 messages, so index 32 cannot be shown; the user chooses
            // between removing the first 32 or staying on the last one a peek can reach.
            if (this._messageIndex >= 32)
            {
                var deleteConfirmation = MessageBox.Show("Only top 32 messages can be shown due to Azure limitations! Delete the top 32 audit messages and continue?", "Maximum messages reached", MessageBoxButtons.YesNo);

                if (deleteConfirmation == DialogResult.Yes)
                {
                    // GetMessages dequeues up to 32 messages, and deleting each one removes it
                    // from the audit queue for good, not just from this view.
                    foreach (var message in this._auditQueue.GetMessages(32))
                        this._auditQueue.DeleteMessage(message);

                    this._messageIndex = 0;
                }
                else
                {
                    // Without deleting, the 32nd message is the last one a peek can reach.
                    this._messageIndex = 31;
                }
            }

            // Peeks index+1 messages and takes the last; for example, index 2 peeks 3 and shows
            // the third. A shorter queue shows its last message instead, and an empty queue shows
            // "no message found".
            var messages = this._auditQueue.PeekMessages(this._messageIndex + 1);
            var cloudQueueMessage = messages.LastOrDefault();
            connectedDecryptedMessageTextBox.Text = cloudQueueMessage != null
                ? this.DecryptMessage(connectedEncryptionKeyTextBox.Text, cloudQueueMessage.AsString)
                : "no message found";
        }

        private string EncryptWithCertificate(byte[] input)
        {
            // A new locator on each call means every encryption prompts for its certificate file
            // again.
            var rsaCryptographicService = new RsaCryptographicService(new FileDialogX509CertificateLocator());
            return Convert.ToBase64String(rsaCryptographicService.Encrypt(input));
        }

        private byte[] CreateContentKeyFromKeySeed()
        {
            var keyId = new Guid(this.keyIdTextBox.Text);
            var keySeed = Convert.FromBase64String(this.keySeedTextBox.Text);
            // Both inputs are parsed before Generate runs, so format errors throw from this
            // method.
            return AesContentKey.Generate(keyId, keySeed).Key;
        }

        private void GenerateBase64Cpix(byte[] contentKey)
        {
            // The Key ID is read from the box again and paired with the key in a single ContentKey
            // entry.
            var keyId = new Guid(this.keyIdTextBox.Text);
            var contentKeyContainer = new ContentKeyContainer();
            contentKeyContainer.ContentKeys.Add(new ContentKey { Id = keyId, Data = contentKey });

            var certLocator = new FileDialogX509CertificateLocator();
            MessageBox.Show("First select the ALSAVEX public CER file. It can be found in the deployment package \"Files\" subfolder.");
            // If either certificate prompt yields null, the method returns and contentKeyResult is
            // left unchanged.
            var cpixEncCert = certLocator.LoadCertificateWithoutPrivateKey();
            if (cpixEncCert == null) return;

            MessageBox.Show("Select a PFX file that is trusted by the tenant that later calls the ALSAVEX API. This would normally be the Calsato DRM Key Service - this certificate is obviously not available. For early/stable environment we provide a test certificate that our test tenant trusts in the deployment package \"Files\" subfolder.", "Select a trusted PFX file");
            var signingCert = certLocator.LoadCertificateWithPrivateKey();
            if (signingCert == null) return;

            // The certificate loaded without a private key is passed first and the one loaded with
            // its private key second.
            var cpixDoc = contentKeyContainer.ToCpix(cpixEncCert, signingCert);
            contentKeyResult.Text = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(cpixDoc));
        }

        private void encryptFileButton_Click(object sender, EventArgs e)
        {
            // Only emptiness is checked here; text that is not Base64 throws later, inside the
            // using block.
            if (string.IsNullOrEmpty(this.encryptFileKeyTextBox.Text))
            {
                MessageBox.Show("Please enter a key that should be used for encryption.");
                return;
            }

            if (string.IsNullOrEmpty(this.encryptFileIvTextBox.Text))
            {
                MessageBox.Show("Please enter an iv that should be used for encryption.");
                return;
            }

            var inputFileDialog = new OpenFileDialog
            {
                Filter = "All files (*.*)|*.*",
                Title = "Select the file to encrypt"
            };

            // Cancelling either dialog returns before any file is opened or created.
            if (inputFileDialog.ShowDialog() == DialogResult.OK)
            {
            }
            else
            {
                return;
            }

            var outputFileDialog = new SaveFileDialog
            {
                Filter = "All files (*.*)|*.*",
                Title = "Save the encrypted file"
            };

            if (outputFileDialog.ShowDialog() == DialogResult.OK)
            {
            }
            else
            {
                return;
            }

            // FileMode.Create truncates an existing output file, and it is opened before the key
            // is parsed, so a key that is not Base64 still leaves an empty output file behind.
            using (var inputFileStream = new FileStream(inputFileDialog.FileName, FileMode.Open, FileAccess.Read))
            using (var outputFileStream = new FileStream(outputFileDialog.FileName, FileMode.Create, FileAccess.Write))
            {
                var key = Convert.FromBase64String(this.encryptFileKeyTextBox.Text);
                var iv = Convert.FromBase64String(this.encryptFileIvTextBox.Text);

                var cryptoService = new KeyIvCryptoService(key, iv);
                // Task.Run runs the stream work on a pool thread; Await is called inside the using
                // blocks, which close both streams once it returns.
                Task.Run(
                    async () => await cryptoService.EncryptStream(inputFileStream, outputFileStream,
                        ProcessingToken.None)).Await();
            }

            MessageBox.Show("Done.");
        }

        private void decryptFileButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.encryptFileKeyTextBox.Text))
            {
                MessageBox.Show("Please enter a key that should be used for decryption.");
                return;
            }

            if (string.IsNullOrEmpty(this.encryptFileIvTextBox.Text))
            {
                MessageBox.Show("Please enter an iv that should be used for decryption.");
                return;
            }

            var inputFileDialog = new OpenFileDialog
            {
                Filter = "All files (*.*)|*.*",
                Title = "Select the file to decrypt"
            };

            if (inputFileDialog.ShowDialog() == DialogResult.OK)
            {
            }
            else
            {
                return;
            }

            var outputFileDialog = new SaveFileDialog
            {
                Filter = "All files (*.*)|*.*",
                Title = "Save the decrypted file"
            };

            if (outputFileDialog.ShowDialog() == DialogResult.OK)
            {
            }
            else
            {
                return;
            }

            using (var inputFileStream = new FileStream(inputFileDialog.FileName, FileMode.Open, FileAccess.Read))
            using (var outputFileStream = new FileStream(outputFileDialog.FileName, FileMode.Create, FileAccess.Write))
            {
                var key = Convert.FromBase64String(this.encryptFileKeyTextBox.Text);
                var iv = Convert.FromBase64String(this.encryptFileIvTextBox.Text);

                var cryptoService = new KeyIvCryptoService(key, iv);
                // Mirrors encryption through DecryptStream, so the same key and IV must be entered
                // as when the file was encrypted.
                Task.Run(
                    async () => await cryptoService.DecryptStream(inputFileStream, outputFileStream,
                        ProcessingToken.None)).Await();
            }

            MessageBox.Show("Done.");
        }
    }
}
