/*
 * Loads X.509 certificates from files the user picks in Windows Forms dialogs. The public
 * certificate is read straight from the chosen file. The PFX is tried first with an empty password
 * and, only if that throws a CryptographicException, once more with a password typed into a small
 * modal form. SelectFile and AskForPassword both give null on cancel, and each load method returns
 * that null unchanged.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Alsavex.Core.Encryption;

namespace EncryptionTools
{
    /// <summary>
    /// Lets the user pick the certificate file on every call; a cancelled dialog returns null.
    /// </summary>
    public class FileDialogX509CertificateLocator : IX509CertificateLocator
    {
        public X509Certificate2 LoadCertificateWithoutPrivateKey()
        {
            var fileName = SelectFile("Certificate files (*.cer;*.crt)|*.cer;*.crt|All files (*.*)|*.*",
                "Select the public certificate (CER) file");
            return fileName == null ? null : new X509Certificate2(fileName);
        }

        /// <summary>
        /// The key is loaded exportable, because CPIX signing needs an exportable key. A PFX
        /// without a password opens directly, otherwise the password is asked for.
        /// </summary>
        public X509Certificate2 LoadCertificateWithPrivateKey()
        {
            var fileName = SelectFile("PFX files (*.pfx;*.p12)|*.pfx;*.p12|All files (*.*)|*.*",
                "Select the certificate file with private key (PFX)");
            if (fileName == null) return null;

            try
            {
                // A PFX that needs a password makes this constructor throw a
                // CryptographicException, which leads to the single retry below.
                return new X509Certificate2(fileName, string.Empty, X509KeyStorageFlags.Exportable);
            }
            catch (CryptographicException)
            {
                var password = AskForPassword(fileName);
                // A wrong typed password throws out of this method uncaught, because only one
                // retry is made.
                return password == null
                    ? null
                    : new X509Certificate2(fileName, password, X509KeyStorageFlags.Exportable);
            }
        }

        private static string SelectFile(string filter, string title)
        {
            using (var dialog = new OpenFileDialog { Filter = filter, Title = title })
            {
                // The dialog is disposed on leaving, and any result other than OK, such as Cancel,
                // gives null.
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        private static string AskForPassword(string fileName)
        {
            using (var form = new Form { Width = 360, Height = 130, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            using (var passwordTextBox = new TextBox { Left = 10, Top = 10, Width = 320, UseSystemPasswordChar = true })
            using (var okButton = new Button { Text = "OK", Left = 255, Top = 45, DialogResult = DialogResult.OK })
            {
                form.Controls.AddRange(new Control[] { passwordTextBox, okButton });
                // AcceptButton lets Enter confirm, and the form closes with OK because the button
                // carries DialogResult.OK. Closing the window any other way gives null.
                form.AcceptButton = okButton;
                form.Text = "Password for " + System.IO.Path.GetFileName(fileName);
                return form.ShowDialog() == DialogResult.OK ? passwordTextBox.Text : null;
            }
        }
    }
}
