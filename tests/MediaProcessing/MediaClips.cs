/*
 * Builds a temporary folder of test media and deletes it in Dispose. The constructor writes an SRT
 * file and muxes it with generated video and two sine tones into clip.mkv. It then cuts that clip
 * into separate video, audio and text MP4 files and adds a broken.mp4 made of plain text. Every
 * ffmpeg run goes through Ffmpeg, which the tests also use to call ffprobe.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Alsavex.Tests.MediaProcessing
{
    /// <summary>
    /// Small clips made with ffmpeg once per test class: 6 s of 320x240 video with an English and a German
    /// audio stream and English SRT subtitles, and the same streams as the files the encoders hand on.
    /// </summary>
    public sealed class MediaClips : IDisposable
    {
        /// <summary>
        /// The initializer runs before the constructor body, so the folder exists before the first
        /// file is written into it, and the Guid gives each instance its own folder.
        /// </summary>
        public DirectoryInfo Folder { get; } = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "alsavex-media-" + Guid.NewGuid().ToString("N")));

        public MediaClips()
        {
            System.IO.File.WriteAllText(Path("subtitles.srt"), "1\n00:00:00,500 --> 00:00:02,000\nHello\n\n2\n00:00:02,500 --> 00:00:04,000\nWorld\n");
            // Stream order in clip.mkv is video 0, the 440 Hz English audio 1, the 660 Hz German
            // audio 2 and the subtitles 3, which the tests address by these indexes.
            Ffmpeg("-f lavfi -i testsrc=size=320x240:rate=25:duration=6 -f lavfi -i sine=frequency=440:duration=6 -f lavfi -i sine=frequency=660:duration=6 " +
                   $"-i \"{Path("subtitles.srt")}\" -map 0 -map 1 -map 2 -map 3 -c:v libx264 -preset ultrafast -c:a aac -c:s srt " +
                   $"-metadata:s:a:0 language=eng -metadata:s:a:1 language=deu -metadata:s:s:0 language=eng \"{Path("clip.mkv")}\"");
            // A keyframe every 50 frames (2 s at 25 fps) and no extra keyframes at scene cuts give
            // evenly spaced keyframes.
            Ffmpeg($"-i \"{Path("clip.mkv")}\" -map 0:0 -c:v libx264 -preset ultrafast -g 50 -keyint_min 50 -sc_threshold 0 \"{Path("video.mp4")}\"");
            Ffmpeg($"-i \"{Path("clip.mkv")}\" -map 0:1 -c:a aac \"{Path("Audio-en.mp4")}\"");
            Ffmpeg($"-i \"{Path("clip.mkv")}\" -map 0:2 -c:a aac \"{Path("Audio-de.mp4")}\"");
            Ffmpeg($"-i \"{Path("clip.mkv")}\" -map 0:3 -c:s ttml \"{Path("Text-en.mp4")}\"");
            System.IO.File.WriteAllText(Path("broken.mp4"), "not a media file");
        }

        public string Path(string name) => System.IO.Path.Combine(Folder.FullName, name);

        public FileInfo File(string name) => new FileInfo(Path(name));

        public static string Ffmpeg(string arguments, string tool = "ffmpeg")
        {
            // ffmpeg gets -y so reruns overwrite existing outputs; any other tool gets only -v
            // error, so stderr carries errors alone.
            var startInfo = new ProcessStartInfo(tool, (tool == "ffmpeg" ? "-y " : string.Empty) + "-v error " + arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(startInfo))
            {
                // Stderr is drained asynchronously while stdout is read to the end, so a full
                // stderr pipe cannot stall the child while this thread waits on stdout.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"{tool} {arguments} failed: {error.Result}");
                // Callers parse this stdout, for example the CSV that ffprobe prints.
                return output;
            }
        }

        public void Dispose()
        {
            // The delete is recursive, so every file the tests wrote into the folder goes with it.
            Folder.Delete(true);
        }
    }
}
