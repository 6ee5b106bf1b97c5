/*
 * Parser that does no per-line matching. It only judges success by a regex passed in by the
 * caller.
 */
namespace Alsavex.MediaProcessing.CommandlineParser
{
	internal class SuccessCommandLineParser : CommandLineParser<ParsingMatch>
	{
		internal SuccessCommandLineParser(string successRegex)
		{
			SuccessMatch = successRegex;
		}

		/// <summary>
		/// Getter-only auto property, so its value is fixed once by the constructor.
		/// </summary>
		protected override string SuccessMatch { get; }
	}
}
