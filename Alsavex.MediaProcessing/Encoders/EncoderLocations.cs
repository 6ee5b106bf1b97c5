/*
 * Holds the paths to the bundled external tools and their support libraries under an "Encoders"
 * folder next to the application. The static constructor extracts the listed embedded files into
 * that folder. Because of this, the files are extracted before any of these paths can be read.
 */
using System;
using System.IO;
using System.Reflection;
using Alsavex.Core.Processing;

namespace Alsavex.MediaProcessing.Encoders
{
    static class EncoderLocations
    {

        /// <summary>
        /// The list names the DLLs the executables depend on as well as the executables. All of
        /// them must land in the same folder that the path fields below combine with "Encoders".
        /// </summary>
        static EncoderLocations()
        {
            // Ensure directory structure is set up.
            EmbeddedPackage.Extract(Assembly.GetExecutingAssembly(), typeof(EncoderLocations).Namespace, 
                                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Encoders"),
                                    "aacgain.exe", "ffmpeg.exe", "js.dll", "libeay32.dll", "libgpac.dll", "ffprobe.exe", "mfc100.dll", "mp4box.exe", "msvcr100.dll", "ssleay32.dll", "x264.exe", "x265-10.exe");
        }


        /// <summary>
        /// The folder name must match the extraction directory above.
        /// </summary>
        internal static string AacGainExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Encoders", "aacgain.exe");
        internal static string FfmpegExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Encoders", "ffmpeg.exe");
        internal static string FfprobeExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Encoders", "ffprobe.exe");
        internal static string Mp4BoxExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Encoders", "mp4box.exe");
        internal static string H264ExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Encoders", "x264.exe");
        internal static string H265ExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Encoders", "x265-10.exe");
    }
}
