/*
 * Shared settings for the media tools. They cover the audio ceilings, the segment length and
 * manifest name, and the protection system IDs. They also hold the culture, a result heuristic and
 * the timeouts for each processing step. The stream extractor caps channels and sampling rate with
 * the audio limits. The packager passes the segment length to the packaging tool and joins the
 * manifest name to its output folder. The manifest writer puts the format version into its version
 * comment.
 */
using System;
using System.Globalization;
using Alsavex.MediaProcessing.Execution;

namespace Alsavex.MediaProcessing
{
	internal static class Constants
	{
		public const double GopSizeInSeconds = 2;
		public const double BitrateBufferSizeInSeconds = 2;

		public const int MaxAudioSamplingRate = 48000;
		public const int MaxAudioChannels = 2;
		public const int AudioBitratePerChannel = 64000;

		/// <summary>
		/// Passed to the packager's -dash-strict option as the target segment length.
		/// </summary>
		public const int DesiredSegmentSizeInMilliseconds = 4000;
		public const string ManifestFilename = "Manifest.mpd";

		/// <summary>
		/// Embedded in the version comment that ManifestManipulator writes into each manifest.
		/// </summary>
		public static int GeneralPurposeMediaFormatsVersion = 6;
		public static readonly Guid WidevineCencProtectionSystemId = new Guid("edef8ba9-79d6-4ace-a3c8-27dcd51d21ed");
		public static readonly Guid PlayReadyCencProtectionSystemId = new Guid("9a04f079-9840-4286-ab92-e65be0885f95");
		public static readonly CultureInfo DefaultCulture = new CultureInfo("en-US");

		/// <summary>
		/// Preset with StandardErrorIsNotError set to true.
		/// </summary>
		public static readonly ExternalToolResultHeuristics LinuxToolResultHeuristics =
			new ExternalToolResultHeuristics
			{
				StandardErrorIsNotError = true
			};
		public static readonly TimeSpan MediaContainerAnalysisTimeout = TimeSpan.FromMinutes(10);

		public static readonly TimeSpan EncodeTextTimeout = TimeSpan.FromMinutes(30);
		/// <summary>
		/// Limit given to Program.Execute for each stream extraction run.
		/// </summary>
		public static readonly TimeSpan ExtractStreamTimeout = TimeSpan.FromHours(5);
		public static readonly TimeSpan EncodeAudioTimeout = TimeSpan.FromHours(5);
		public static readonly TimeSpan SetLanguageTimeout = TimeSpan.FromMinutes(10);
		public static readonly TimeSpan LevelAudioTimeout = TimeSpan.FromHours(5);
		public static readonly TimeSpan EncodeVideoTimeout = TimeSpan.FromDays(5);
		/// <summary>
		/// Limit given to Program.Execute for the packaging tool run.
		/// </summary>
		public static readonly TimeSpan PackageStreamsTimeout = TimeSpan.FromHours(10);
		public static readonly TimeSpan EncryptStreamTimeout = TimeSpan.FromHours(10);
	}
}
