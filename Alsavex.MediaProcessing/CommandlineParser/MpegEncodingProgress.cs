using System;

namespace Alsavex.MediaProcessing.CommandlineParser
{
	/// <summary>
	/// Progress state: total duration, current position and a derived whole percentage.
	/// </summary>
	public class MpegEncodingProgress : ParsingMatch
	{
		public TimeSpan? VideoDuration { get; set; }
		public TimeSpan? CurrentEncodingPosition { get; set; }

		public ushort? Progress
		{
			get
			{
				if (VideoDuration != null && CurrentEncodingPosition != null)
					return (ushort)(CurrentEncodingPosition.Value.TotalSeconds / VideoDuration.Value.TotalSeconds * 100);
				// Null until both the duration and a position have been seen.
				return null;
			}
		}
	}
}
