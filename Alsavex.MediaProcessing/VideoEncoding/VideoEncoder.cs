using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Processing;
using Alsavex.MediaProcessing.CommandlineParser;
using Alsavex.MediaProcessing.Encoders;
using Alsavex.MediaProcessing.Execution;
using Alsavex.Messages.Core;

namespace Alsavex.MediaProcessing.VideoEncoding
{
	/// <summary>
	/// Encodes renditions with ffmpeg: a fixed GOP of Constants.GopSizeInSeconds without scene-cut
	/// keyframes, so DASH segments start on IDR frames, and a VBV buffer of
	/// Constants.BitrateBufferSizeInSeconds. The source is scaled to cover the rendition and
	/// cropped centred to it.
	/// </summary>
	public class VideoEncoder : IVideoEncoder
	{
		public VideoProcessingResult EncodeVideo(FileInfo sourceVideoFile, FileInfo outputVideoFile, VideoStreamInfo sourceInfo, VideoRepresentation representation, VideoFormat format, OptimizeFor optimizeFor, ProcessingToken token)
		{
			IoHelper.EnsureDirectoryExists(outputVideoFile.Directory);
			IoHelper.EnsureTargetFileDoesNotExist(outputVideoFile);

			var gopSize = (int)Math.Round(GetFramerate(sourceInfo) * Constants.GopSizeInSeconds);
			var bitrate = representation.BitrateInKbps;
			var bufferSize = (int)(bitrate * Constants.BitrateBufferSizeInSeconds);
			var width = representation.Width / 2 * 2;
			var height = representation.Height / 2 * 2;
			var preset = optimizeFor == OptimizeFor.Quality ? "slow" : optimizeFor == OptimizeFor.Balance ? "medium" : "veryfast";
			var deinterlace = sourceInfo.IsInterlaced ? "yadif=0:-1:1," : string.Empty;
			var codec = format == VideoFormat.H265
				? $"-c:v libx265 -profile:v main10 -pix_fmt yuv420p10le -preset {preset} -x265-params \"keyint={gopSize}:min-keyint={gopSize}:scenecut=0:open-gop=0\" -tag:v hvc1"
				: $"-c:v libx264 -profile:v high -pix_fmt yuv420p -preset {preset} -g {gopSize} -keyint_min {gopSize} -sc_threshold 0";

			// No -nostats: the parser follows the progress lines, and verbose logging prints the
			// per-stream summary that the success pattern looks for.
			var arguments = $"-analyzeduration 2147483647 -probesize 2147483647 -i \"{sourceVideoFile.FullName}\" -map 0:{sourceInfo.StreamIndex} -an -sn -dn " +
							$"-vf \"{deinterlace}scale='trunc(iw*sar/2)*2':ih,scale={width}:{height}:force_original_aspect_ratio=increase,crop={width}:{height},setsar=1\" " +
							$"{codec} -b:v {bitrate}k -maxrate {bitrate}k -bufsize {bufferSize}k -movflags +faststart -y \"{outputVideoFile.FullName}\" -loglevel verbose";

			MpegEncodingProgress progress = null;
			var parser = new MpegEncodingCommandLineParser { FoundErrorMatchEvent = match => progress = match };
			var log = Program.Execute(EncoderLocations.FfmpegExePath, arguments, parser, Constants.EncodeVideoTimeout, token);

			return new VideoProcessingResult
			{
				OutputFilePath = outputVideoFile.FullName,
				Success = log.IsSuccess,
				LogOutput = log.AllOutput,
				Duration = progress?.CurrentEncodingPosition ?? progress?.VideoDuration ?? TimeSpan.Zero
			};
		}

		/// <summary>
		/// One ffmpeg run writes a frame for each of the given seconds; the select filter for it is the
		/// instruction file. A "%d" in the pattern is numbered from 1 in interval order.
		/// </summary>
		public ScreenshotsProcessingResult ExtractScreenshots(FileInfo sourceVideoFile, VideoStreamInfo sourceInfo, List<int> intervals, int quality, string pattern, string outputPath, ProcessingToken token)
		{
			IoHelper.EnsureDirectoryExists(outputPath);
			var framerate = GetFramerate(sourceInfo);
			var instructionFile = Path.Combine(outputPath, "screenshots.filter");
			File.WriteAllText(instructionFile, "select='" + string.Join("+", intervals.Select(s => $"eq(n\\,{(int)Math.Round(s * framerate)})")) + "'");

			var arguments = $"-analyzeduration 2147483647 -probesize 2147483647 -i \"{sourceVideoFile.FullName}\" -map 0:{sourceInfo.StreamIndex} " +
							$"-filter_script:v \"{instructionFile}\" -vsync vfr -q:v {quality} \"{Path.Combine(outputPath, pattern)}\" -y -nostats -loglevel verbose";
			var log = Program.Execute(EncoderLocations.FfmpegExePath, arguments, Constants.EncodeVideoTimeout, token);

			var files = Enumerable.Range(1, intervals.Count)
				.Select(i => Regex.Replace(pattern, @"%0?(\d*)d", m => i.ToString("D" + (m.Groups[1].Value == "" ? "1" : m.Groups[1].Value))))
				.Distinct()
				.ToDictionary(name => name, name => File.Exists(Path.Combine(outputPath, name)));
			return new ScreenshotsProcessingResult
			{
				OutputFilePath = instructionFile,
				Success = log.IsSuccess && files.Values.All(exists => exists),
				LogOutput = log.AllOutput,
				Files = files
			};
		}

		private static double GetFramerate(VideoStreamInfo sourceInfo)
		{
			return sourceInfo.Framerate > 0 ? sourceInfo.Framerate : 25;
		}
	}
}
