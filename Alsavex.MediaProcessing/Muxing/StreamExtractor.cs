using System.IO;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Processing;
using Alsavex.MediaProcessing.CommandlineParser;
using Alsavex.MediaProcessing.Encoders;
using Alsavex.MediaProcessing.Execution;

namespace Alsavex.MediaProcessing.Muxing
{
	public class StreamExtractor : IStreamExtractor
	{
		public ProcessingResult ExtractVideoStream(
			FileInfo sourceFile,
			FileInfo targetFile,
			int streamIndex,
			ProcessingToken token)
		{
			// Copies the video stream without re-encoding and drops audio and subtitles; format
			// slots are {0} source, {1} target, {2} stream index.
			return ExtractStream(
				sourceFile,
				targetFile,
				streamIndex,
				"-analyzeduration 2147483647 -probesize 2147483647 -i \"{0}\" -map 0:{2} -c:v copy -an -sn \"{1}\" -y -nostats -loglevel debug",
				@"Output stream .+ \(video\): [0-9][0-9]+ packets muxed \([0-9][0-9]+ bytes\)", // -loglevel debug THIS NEEDS TO BE DEBUG TO END UP IN THE STDERR!!!
				token
				);
		}

		/// <summary>
		/// Channels and sampling rate are capped, e.g. 6 channels at 96000 become 2 channels at
		/// 48000, and written as 16-bit PCM.
		/// </summary>
		public ProcessingResult ExtractAudioStream(
			FileInfo sourceFile,
			FileInfo targetFile,
			int streamIndex,
			int channels,
			int samplingRate,
			ProcessingToken token)
		{
			// The extracted audio is resampled to at most two channels
			// and a sane sampling rate before it gets encoded to AAC.

			channels = System.Math.Min(Constants.MaxAudioChannels, channels);
			samplingRate = System.Math.Min(Constants.MaxAudioSamplingRate, samplingRate);

			// Doubled braces survive interpolation as {0}, {1} and {2} for the later string.Format
			// call.
			return ExtractStream(
				sourceFile,
				targetFile,
				streamIndex,
				$"-analyzeduration 2147483647 -probesize 2147483647 -i \"{{0}}\" -map 0:{{2}} -vn -sn -c:a pcm_s16le -ac {channels} -ar {samplingRate} \"{{1}}\" -y -nostats -loglevel debug",
				@"Output stream .+ \(audio\): [0-9][0-9]+ frames encoded \([0-9][0-9]+ samples\); [0-9][0-9]+ packets muxed \([0-9][0-9]+ bytes\)", // -loglevel debug THIS NEEDS TO BE DEBUG TO END UP IN THE STDERR!!!
				token
				);
		}

		public ProcessingResult ExtractSubtitleStream(
			FileInfo sourceFile,
			FileInfo targetFile,
			int streamIndex,
			ProcessingToken token)
		{
			// The subtitle stream is converted to TTML with video and audio dropped.
			return ExtractStream(
				sourceFile,
				targetFile,
				streamIndex,
				"-analyzeduration 2147483647 -probesize 2147483647 -i \"{0}\" -map 0:{2} -c:a -vn -an -codec:s:0 ttml \"{1}\" -y -nostats -loglevel debug",
				@"Output stream .+ \(subtitle\): [0-9]+ frames encoded; [0-9]+ packets muxed \([0-9]+ bytes\)", // -loglevel debug THIS NEEDS TO BE DEBUG TO END UP IN THE STDERR!!!
				token
				);

		}

		/// <summary>
		/// The success pattern is only found when ffmpeg runs with debug logging, which writes the
		/// per-stream summary to standard error.
		/// </summary>
		private ProcessingResult ExtractStream(
			FileInfo sourceFile,
			FileInfo targetFile,
			int streamIndex,
			string parameters,
			string successRegex,
			ProcessingToken token)
		{
			// Ensure the target directory exists.
			IoHelper.EnsureDirectoryExists(targetFile.Directory);

			// Remove target file if it exists.
			IoHelper.EnsureTargetFileDoesNotExist(targetFile);

			// Format the arguments.
			string arguments = string.Format(
				parameters,
				sourceFile.FullName,
				targetFile.FullName,
				streamIndex);

			// Execute ffmpeg and process the result.
			var matchAnalyzer = new SuccessCommandLineParser(successRegex);

			var result = Execution.Program.Execute(
				EncoderLocations.FfmpegExePath,
				arguments,
				matchAnalyzer,
				Constants.ExtractStreamTimeout,
				token);

			return new ProcessingResult
			{
				OutputFilePath = targetFile.FullName,
				Success = result.IsSuccess,
				LogOutput = result.AllOutput
			};
		}
	}
}
