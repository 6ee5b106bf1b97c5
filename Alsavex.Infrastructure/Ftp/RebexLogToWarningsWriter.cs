/*
 * Passes Rebex log messages that reach the threshold in Level on to WarningsDispatcher. The sender
 * fixed at construction is passed along with each message. Both Write overloads go through the
 * same level filter.
 */
using System;
using Rebex;
using Rebex.Net;
using Alsavex.Infrastructure.Events;

namespace Alsavex.Infrastructure.Ftp
{
	public class RebexLogToWarningsWriter : ILogWriter
	{
		private readonly object _sender;

		public RebexLogToWarningsWriter(object sender, LogLevel level)
		{
			_sender = sender;
			Level = level;
		}

		public void Write(LogLevel level, Type objectType, int objectId, string area, string message)
		{
			LogToWarnings(level, _sender, message);
		}

		/// <summary>
		/// The buffer, offset and length are ignored, and only the message is forwarded.
		/// </summary>
		public void Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer,
			int offset, int length)
		{
			LogToWarnings(level, _sender, message);
		}

		public LogLevel Level { get; set; }

		private void LogToWarnings(LogLevel level, object sender, string message)
		{
			if (!CanLogAccordingToLevel(level))
				return;

			WarningsDispatcher.Instance.Send(sender, message);
		}

		/// <summary>
		/// Off never passes; other levels, Debug too, pass when they are at least as severe as
		/// Level.
		/// </summary>
		private bool CanLogAccordingToLevel(LogLevel level)
		{
			if (level == LogLevel.Off)
				return false;

			// With Debug as the threshold, every level except Off gets through.
			if (Level == LogLevel.Debug)
				return true;

			return Level <= level;
		}
	}
}
