/*
 * Encodes one audio stream to an AAC MP4 file whose length matches a reference duration, then runs
 * two follow-up tools on that file. ffmpeg decodes the source, appends silence, cuts the result at
 * the reference duration and encodes it with a channel count and bitrate derived from the input.
 * If the ffmpeg output contains no "Error:", aacgain and then mp4box are run on the same output
 * file. The text from every tool run is collected into the returned log.
 */
using System;
using System.IO;
using System.Text;
using Alsavex.MediaProcessing.Encoders;
using Alsavex.MediaProcessing.Execution;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Processing;

namespace Alsavex.MediaProcessing.AudioEncoding
{
    public class AacEncoder : IAudioEncoder
    {

        /// <summary>
        /// Wraps the path in single quotes and escapes backslashes, then colons, because a colon
        /// separates options inside an ffmpeg filter argument; C:\a becomes 'C\:\\a'.
        /// </summary>
        private static String FfmpegFilterParameterEscape(String path) => $"'{path.Replace("\\", "\\\\").Replace(":", "\\:")}'";

        public ProcessingResult EncodeAudio(FileInfo audioStreamFile, FileInfo outputAudioMp4File, TimeSpan referenceDuration, int channels, string language, ProcessingToken token)
        {
            IoHelper.EnsureDirectoryExists(outputAudioMp4File.Directory);
            IoHelper.EnsureTargetFileDoesNotExist(outputAudioMp4File);

            var totalMilliseconds = (long) referenceDuration.TotalMilliseconds;
            // Formats whole seconds plus three-digit milliseconds for ffmpeg's -t option: 83045 ms
            // gives "83.045".
            var totalSecondsFormatted = $"{totalMilliseconds/1000}.{totalMilliseconds%1000:D3}";

            var targetChannels = Math.Min(Constants.MaxAudioChannels,channels);
            var targetBitrate = Constants.AudioBitratePerChannel*targetChannels;
            // The concat filter appends endless silence from aevalsrc=0 to the decoded audio, and
            // -t then cuts at the reference length, so a short source is padded and a long one is
            // trimmed to the same duration.
            var encodingParameters = $"-f lavfi -analyzeduration 2147483647 -probesize 2147483647 -i \"amovie={FfmpegFilterParameterEscape(audioStreamFile.FullName)}:streams=0 [a0]; aevalsrc=0 [a1]; [a0] [a1] concat=v=0:a=1 [out0]\" -map 0:0 -vn -sn -c:a aac -ac {targetChannels} -b:a {targetBitrate} -t {totalSecondsFormatted} -nostats \"{outputAudioMp4File.FullName}\"";

            var encodingOutput = Program.Execute(EncoderLocations.FfmpegExePath, encodingParameters, Constants.EncodeAudioTimeout, token);
            var result = new StringBuilder();
            result.AppendLine(encodingOutput.AllOutput);
            // Stops here on cancellation so the follow-up tools never run on a partly written
            // file.
            token.ThrowIfCancellationRequested();

            // Success depends only on this text check of the ffmpeg output; the results of the
            // aacgain and mp4box runs below only add to the log.
            var success = !encodingOutput.AllOutput.Contains("Error:");

            if (success)
            {
                var levelingParameters = $"-c -r -q -d 2.0 \"{outputAudioMp4File.FullName}\"";
                var levelingOutput = Program.Execute(EncoderLocations.AacGainExePath, levelingParameters, Constants.LevelAudioTimeout, token);
                result.AppendLine(levelingOutput.AllOutput);

                // mp4box's -lang option tags the audio track in place with the given language
                // code.
                var langParams = $"-lang {language} \"{outputAudioMp4File.FullName}\"";
                var langOutput = Program.Execute(EncoderLocations.Mp4BoxExePath, langParams, Constants.SetLanguageTimeout, token);
                result.AppendLine(langOutput.AllOutput);
            }

            return new ProcessingResult { OutputFilePath = outputAudioMp4File.FullName, Success = success, LogOutput = result.ToString() };
        }
    }
}
