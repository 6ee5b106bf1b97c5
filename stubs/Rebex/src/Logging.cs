// Stand-in for Rebex's logging types (Rebex.ILogWriter, Rebex.LogLevel): only the members Alsavex uses.
namespace Rebex
{
	/// <summary>Severity of a log message, from the most verbose to Off; a higher value is more severe.</summary>
	public enum LogLevel
	{
		Debug = 10,
		Info = 20,
		Warning = 30,
		Error = 40,
		Off = 100
	}

	/// <summary>Receives the messages of an Ftp object whose level is at least <see cref="Level"/>.</summary>
	public interface ILogWriter
	{
		LogLevel Level { get; set; }

		void Write(LogLevel level, System.Type objectType, int objectId, string area, string message);

		void Write(LogLevel level, System.Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length);
	}
}
