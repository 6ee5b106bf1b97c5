/*
 * Minimal result of parsing one output line. IsMatch tells callers whether to act on it.
 */
namespace Alsavex.MediaProcessing.CommandlineParser
{
	public class ParsingMatch
	{
		public bool IsMatch { get; set; }
	}
}
