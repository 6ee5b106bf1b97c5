/*
 * Packages encoded video, audio and subtitle files into a DASH presentation with the packaging
 * tool. The step order is: gather the inputs, make sure the temp folder exists, wipe the output
 * folder, and check for cancellation. It then builds the arguments and runs the tool with a
 * regex-based success check. The manifest is corrected only after a successful run. The result
 * always points at the manifest path, even when packaging failed.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Processing;
using Alsavex.MediaProcessing.CommandlineParser;
using Alsavex.MediaProcessing.Encoders;
using Alsavex.MediaProcessing.Execution;

namespace Alsavex.MediaProcessing.Packaging
{
	public class Packager : IPackager
	{
		public ProcessingResult PackageDashVideo(
			IList<FileInfo> videoStreamFiles,
			IList<FileInfo> audioStreamFiles,
			IList<FileInfo> subtitleStreamFiles,
			DirectoryInfo outputDirectory,
			DirectoryInfo tempDirectory,
			ProcessingToken token)
		{
			// Input order is all video files, then audio, then subtitles. This order is the order
			// in which they reach the tool.
			var files = new List<FileInfo>(videoStreamFiles);
			files.AddRange(audioStreamFiles);
			files.AddRange(subtitleStreamFiles);

			var inputPath = ToSeparatedString(files, separator: " ");

			var outputPath = Path.Combine(outputDirectory.ToString(), Constants.ManifestFilename);

			IoHelper.EnsureDirectoryExists(tempDirectory);

			// Output directory must be empty to avoid filename collisions.
			IoHelper.EnsureNewDirectory(outputDirectory);

			token.ThrowIfCancellationRequested();

			// Trimming trailing separators stops a final backslash from escaping the closing quote
			// of the -tmp argument.
			var tempDirectoryNormalized = tempDirectory.FullName.TrimEnd('/', '\\');

			const string argumentsFormat = "-noprog " +
										   "-dash-strict {0} " +	// 4 seconds segments
										   "-out \"{1}\" " +
										   "-profile \"dashavc264:live\" " +
										   "-sample-groups-traf " +
										   "-bs-switching no " +	// avoid signalling in MPD
										   "-logs all@info " +
										   "-tmp \"{2}\" " +
										   "{3}";

			var arguments =
					string.Format(
						argumentsFormat,
						Constants.DesiredSegmentSizeInMilliseconds,
						outputPath,
						tempDirectoryNormalized,
						inputPath);

			// A run counts as successful only if the tool's log reports generating the MPD.
			var matchAnalyzer =new SuccessCommandLineParser(@"\[DASH\] Generating MPD at time");

			var result = Program.Execute(
				EncoderLocations.Mp4BoxExePath,
				arguments,
				matchAnalyzer,
				Constants.PackageStreamsTimeout,
				token
			);

			if (result.IsSuccess)
			{
				// Manipulate the manifest.
				token.SendHeartbeat();
				new ManifestManipulator().CorrectManifest(outputPath);
			}

			return new ProcessingResult
			{
				OutputFilePath = outputPath,
				Success = result.IsSuccess,
				LogOutput = result.AllOutput,
			};
		}

		/// <summary>
		/// Quotes each path and joins the paths. For example ["a","b"] gives "\"a\" \"b\"" with a
		/// space separator. A null list gives null, and an empty list gives an empty string.
		/// </summary>
		private static string ToSeparatedString(IEnumerable<FileInfo> files, string separator = ", ", string quote = "\"")
		{
			if (files == null)
				return null;

			var input = files.Aggregate(string.Empty,
				(current, item) => $"{current}{quote}{item.FullName}{quote}{separator}");

			// The fold leaves one trailing separator, and it is cut off here.
			return string.IsNullOrEmpty(input) ? string.Empty : input.Substring(0, input.Length - separator.Length);
		}

    }
}
