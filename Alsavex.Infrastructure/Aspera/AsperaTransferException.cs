/*
 * Carries a FASP error code alongside the message; the named constants are the codes the Aspera
 * client branches on.
 */
using System;

namespace Alsavex.Infrastructure.Aspera
{
	internal class AsperaTransferException : Exception
	{
		public const int UserAbortedOperation = 28;
		public const int FileOrDirectoryNotFound = 43;
		public const int ConnectionTimeout = 12;

		public AsperaTransferException(string message)
			: base(message)
		{
		}

		public int ErrorCode { get; set; }
	}
}
