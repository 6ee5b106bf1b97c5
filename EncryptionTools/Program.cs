using System;
using System.Windows.Forms;

namespace EncryptionTools
{
    internal static class Program
    {
        /// <summary>
        /// STA is needed for the open and save file dialogs.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // A failure in a button handler is shown, as .NET's default does; Mono would end the program.
            Application.ThreadException += (sender, e) => MessageBox.Show("Failure - something went wrong: " + e.Exception.Message);
            Application.Run(new MainForm());
        }
    }
}
