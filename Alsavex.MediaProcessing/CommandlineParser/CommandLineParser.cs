/*
 * Base for parsers that watch a command-line tool's output line by line. Each received line is
 * first appended to a standard or error buffer, and only then parsed when a handler is attached,
 * so the full log is kept even with no subscribers. Derived classes override the per-line parse
 * methods to raise progress matches. After the tool ends, IsSuccess runs the SuccessMatch pattern
 * over the buffered text. Each buffer has its own lock, so both streams can be fed from separate
 * threads without blocking each other.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Alsavex.MediaProcessing.CommandlineParser
{
	internal abstract class CommandLineParser<T> where T : ParsingMatch, new()
	{
		/// <summary>
		/// Callback signature used for both the standard-output and error-output match handlers.
		/// </summary>
		public delegate void FoundMatch(T match);

		private readonly object _standardOutputLock = new object();
		private readonly object _errorOutputLock = new object();

		private readonly StringBuilder _standardOutput = new StringBuilder();
		private readonly StringBuilder _errorOutput = new StringBuilder();

		public FoundMatch FoundStandardMatchEvent { get; set; }
		public FoundMatch FoundErrorMatchEvent { get; set; }

		/// <summary>
		/// Regex that IsSuccess searches for in the combined output to decide whether the run
		/// succeeded.
		/// </summary>
		protected abstract string SuccessMatch { get; }

		protected virtual RegexOptions RegexOptions
		{
			// Multiline lets ^ and $ anchor at each line of the buffered output rather than only
			// at its ends.
			get { return RegexOptions.Multiline; }
		}

		/// <summary>
		/// The default never matches, so the handler is never called unless a subclass overrides
		/// this.
		/// </summary>
		protected virtual T ParseForStandardMatch(string line)
		{
			return new T
			{
				IsMatch = false
			};
		}

		protected virtual T ParseForErrorMatch(string line)
		{
			return new T
			{
				IsMatch = false
			};
		}

		public void StandardOutputReceived(string line)
		{
			// Buffering comes before the handler check, so IsSuccess sees every line even when
			// nobody subscribes.
			AddStandardOutputString(line);
			if (FoundStandardMatchEvent == null)
				return;

			var matchResult = ParseForStandardMatch(line);
			if (matchResult.IsMatch)
			{
				FoundStandardMatchEvent(matchResult);
			}
		}

		public void StandardErrorReceived(string line)
		{
			AddErrorOutputString(line);
			if (FoundErrorMatchEvent == null)
				return;

			var matchResult = ParseForErrorMatch(line);
			if (matchResult.IsMatch)
			{
				FoundErrorMatchEvent(matchResult);
			}
		}

		public bool IsSuccess()
		{
			// Standard output is joined before error output, so a pattern spanning both streams
			// only matches in that order.
			var outputs = string.Empty;
			lock (_standardOutputLock)
			{
				outputs += _standardOutput;
			}
			lock (_errorOutputLock)
			{
				outputs += _errorOutput;
			}
			return Regex.IsMatch(outputs, SuccessMatch, RegexOptions);
		}

		protected void AddStandardOutputString(string s)
		{
			lock (_standardOutputLock)
			{
				_standardOutput.AppendLine(s);
			}
		}

		protected void AddErrorOutputString(string s)
		{
			lock (_errorOutputLock)
			{
				_errorOutput.AppendLine(s);
			}
		}
	}
}
