// Stand-in for the DRM key server: starts the HTTP server on this machine.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace KeyServer
{
    internal static class Program
    {
        private static void Main()
        {
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            var settings = ConfigurationManager.AppSettings;
            using (var server = new KeyServerHost(settings["KeyServerUrl"],
                Path.Combine(directory, settings["KeySeedsFile"]),
                Path.Combine(directory, settings["SigningCertificateFile"])))
            {
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                server.Start();
                Console.WriteLine("Key server listening on " + settings["KeyServerUrl"] + " (Ctrl-C stops it)");
                stop.WaitOne();
            }
        }
    }
}
