/*
 * Logging levels in declaration order Off, Error, Warn, Info, with values 0 to 3.
 */
namespace Alsavex.Infrastructure.Logging
{
	public enum LogLevel
	{
		Off,
		Error,
		Warn,
		Info
	}
}
