using System;

namespace Alsavex.MediaProcessing.Execution
{
	/// <summary>
	/// How an external tool ended. Succeeded needs exit code 0 and, unless the heuristics say
	/// otherwise, no standard error output.
	/// </summary>
	public class ExternalToolResult
	{
		public bool Succeeded { get; set; }
		public int ExitCode { get; set; }
		public TimeSpan Duration { get; set; }
	}
}
