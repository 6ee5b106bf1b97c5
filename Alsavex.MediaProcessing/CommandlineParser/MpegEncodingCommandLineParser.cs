/*
 * Tracks encoding progress from the encoder's log lines, read from either output stream. One
 * shared progress object records the container duration, which is captured only once. It also
 * records the furthest encoding position seen. That object is returned as a match only when a line
 * advances the position. Parsing runs only while a handler is attached to the matching event in
 * the base class, so the duration is captured only if one is.
 */
using System;
using System.Text.RegularExpressions;

namespace Alsavex.MediaProcessing.CommandlineParser
{
	class MpegEncodingCommandLineParser : CommandLineParser<MpegEncodingProgress>
	{
		/// <summary>
		/// Shared, mutable result handed to every handler. Callers receive the same instance each
		/// time and see later updates.
		/// </summary>
		private readonly MpegEncodingProgress _match = new MpegEncodingProgress
		{
			IsMatch = true,
		};

		protected override MpegEncodingProgress ParseForErrorMatch(string line)
		{
			return ParseForMatch(line);
		}

		protected override MpegEncodingProgress ParseForStandardMatch(string line)
		{
			return ParseForMatch(line);
		}

		private MpegEncodingProgress ParseForMatch(string line)
		{			
			// Container duration
			if (_match.VideoDuration == null)
			{
				// Only the first line carrying "Duration: ..., start:" sets this. Later duration
				// lines are ignored.
				_match.VideoDuration = MatchTimeSpan(line, "Duration: (.*?), start:");
			}

			// Encoding position
			var position = MatchTimeSpan(line, @"frame=.+size=.+time=(.*?) bitrate");
			// Only a strictly larger position raises a match. A repeated time= value, or a lower
			// one, yields a non-matching result.
			if (position != null && (_match.CurrentEncodingPosition == null || position > _match.CurrentEncodingPosition))
			{
				_match.CurrentEncodingPosition = position;
				return _match;
			}

			return new MpegEncodingProgress
			{
				IsMatch = false,
			};
		}

		private static TimeSpan? MatchTimeSpan(string input, string regex)
		{
			if (input == null) return null;

			// RightToLeft takes the last occurrence in the line, so a line with several progress
			// reports uses the latest.
			var match = Regex.Match(input, regex, RegexOptions.RightToLeft);

			if (match.Success && match.Groups.Count > 1)
			{
				TimeSpan time;
				// A captured text that TimeSpan cannot parse gives null, the same as no match.
				if (TimeSpan.TryParse(match.Groups[1].Value, out time))
				{
					return time;
				}
			}

			return null;
		}

		protected override string SuccessMatch
		{
			get { return @"Output stream .+ \(video\): [0-9][0-9]+ frames encoded; [0-9][0-9]+ packets muxed \([0-9][0-9]+ bytes\);"; }
		}
	}
}
