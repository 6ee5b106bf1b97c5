/*
 * Converts a subtitle file into a TTML track with ffmpeg, then sets the track's language with
 * MP4Box. A TTML source is first rewritten as WebVTT in the temporary directory by TtmlToWebVtt,
 * which takes its cue times from ToVttTime. The output of both tools is joined into one log.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Processing;
using Alsavex.MediaProcessing.CommandlineParser;
using Alsavex.MediaProcessing.Encoders;
using Alsavex.MediaProcessing.Execution;

namespace Alsavex.MediaProcessing.TextEncoding
{
	/// <summary>
	/// Turns a subtitle file into TTML in MP4, the form StreamExtractor gives embedded subtitles,
	/// cut to the video length and tagged with its language.
	/// </summary>
	public class TextStreamEncoder : ITextStreamEncoder
	{
		public ProcessingResult Encode(FileInfo sourceFile, FileInfo targetFile, DirectoryInfo tempDirectory, string language, string codecName, TimeSpan videoLength, ProcessingToken token)
		{
			IoHelper.EnsureDirectoryExists(targetFile.Directory);
			IoHelper.EnsureTargetFileDoesNotExist(targetFile);

			// ffmpeg reads no TTML, so a TTML document is first written as WebVTT.
			var input = sourceFile;
			if (string.Equals(codecName, "TTML", StringComparison.OrdinalIgnoreCase))
			{
				IoHelper.EnsureDirectoryExists(tempDirectory);
				// The WebVTT copy keeps the source's base name with a .vtt extension; for example,
				// subs.ttml becomes subs.vtt.
				input = new FileInfo(Path.Combine(tempDirectory.FullName, Path.GetFileNameWithoutExtension(sourceFile.Name) + ".vtt"));
				File.WriteAllText(input.FullName, TtmlToWebVtt(sourceFile.FullName), Encoding.UTF8);
			}

			// The length in milliseconds is split into seconds and a three-digit fraction, so
			// 83,045 ms gives "-t 83.045". A zero or negative length adds no limit.
			var duration = videoLength > TimeSpan.Zero ? $"-t {(long)videoLength.TotalMilliseconds / 1000}.{(long)videoLength.TotalMilliseconds % 1000:D3} " : string.Empty;
			var arguments = $"-analyzeduration 2147483647 -probesize 2147483647 -i \"{input.FullName}\" -map 0:0 -c:s ttml {duration}\"{targetFile.FullName}\" -y -nostats -loglevel verbose";
			// Success depends on the parser finding ffmpeg's summary line for the subtitle output
			// stream in the verbose log.
			var encodingOutput = Program.Execute(EncoderLocations.FfmpegExePath, arguments,
				new SuccessCommandLineParser(@"Output stream .+ \(subtitle\): .*packets muxed"), Constants.EncodeTextTimeout, token);
			var log = new StringBuilder(encodingOutput.AllOutput);

			if (encodingOutput.IsSuccess)
			{
				// The language step runs only after a successful encode, and its outcome does not
				// change Success.
				var langOutput = Program.Execute(EncoderLocations.Mp4BoxExePath, $"-lang {language} \"{targetFile.FullName}\"", Constants.SetLanguageTimeout, token);
				log.AppendLine(langOutput.AllOutput);
			}

			return new ProcessingResult { OutputFilePath = targetFile.FullName, Success = encodingOutput.IsSuccess, LogOutput = log.ToString() };
		}

		private static string TtmlToWebVtt(string ttmlFile)
		{
			var vtt = new StringBuilder("WEBVTT").AppendLine().AppendLine();
			foreach (var paragraph in XDocument.Load(ttmlFile).Descendants().Where(e => e.Name.LocalName == "p"))
			{
				// Text nodes, including those inside nested elements, are kept and br elements
				// become line breaks.
				var text = string.Concat(paragraph.DescendantNodes().Select(n => n is XText t ? t.Value : (n as XElement)?.Name.LocalName == "br" ? "\n" : string.Empty));
				// Each line is trimmed and blank lines are dropped, which removes the XML
				// indentation.
				text = string.Join("\n", text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
				vtt.AppendLine($"{ToVttTime((string)paragraph.Attribute("begin"))} --> {ToVttTime((string)paragraph.Attribute("end"))}").AppendLine(text).AppendLine();
			}
			return vtt.ToString();
		}

		/// <summary>
		/// TTML clock times ("00:00:01.500") and offsets ("1.5s", "1500ms") as WebVTT times.
		/// </summary>
		private static string ToVttTime(string ttmlTime)
		{
			TimeSpan time;
			// "ms" is tested before "s" because "1500ms" also ends in s; "1.5s" and "1500ms" both
			// give 00:00:01.500.
			if (ttmlTime.EndsWith("ms"))
				time = TimeSpan.FromMilliseconds(double.Parse(ttmlTime.TrimEnd('m', 's'), Constants.DefaultCulture));
			else if (ttmlTime.EndsWith("s"))
				time = TimeSpan.FromSeconds(double.Parse(ttmlTime.TrimEnd('s'), Constants.DefaultCulture));
			else
				time = TimeSpan.Parse(ttmlTime, Constants.DefaultCulture);
			// The hh format writes only the hours part of the TimeSpan, from 0 to 23; days are not
			// written.
			return time.ToString(@"hh\:mm\:ss\.fff");
		}
	}
}
