using System;
using System.IO;
using System.Net.Sockets;
using Rebex.Net;

namespace Alsavex.Infrastructure.Ftp
{
	public sealed partial class FtpsClient
	{
		/// <summary>
		/// Transient: connection, socket and timeout errors, and FTP 4xx replies; a 5xx reply or a
		/// cancellation is final. AggregateExceptions from the awaited tasks are unwrapped first.
		/// </summary>
		private static bool ShouldRetry(Exception exception)
		{
			var aggregate = exception as AggregateException;
			if (aggregate != null)
				exception = aggregate.Flatten().InnerException ?? exception;

			var ftpException = exception as FtpException;
			if (ftpException != null)
				return ftpException.Code >= 400 && ftpException.Code < 500;

			if (exception is OperationCanceledException)
				return false;

			return exception is IOException || exception is SocketException || exception is TimeoutException;
		}
	}
}
