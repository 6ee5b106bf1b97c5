/*
 * Adapts FASP transfer events to the callbacks supplied by the Aspera client. Session errors and
 * stops end the session through the completion callback. Every other event goes to the state
 * reporter and then to per-file percentage reporting. The last percentage reported for each file
 * name is remembered, so only increases are passed on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aspera.Transfer;
using Alsavex.Core.Processing;

namespace Alsavex.Infrastructure.Aspera
{
	internal sealed class AsperaProgressListener : FileTransferListener
	{
		private readonly Dictionary<string, ushort> _progressTrack = new Dictionary<string, ushort>();
		private readonly Action<SessionStats, FileStats> _sessionStateReporter;
		private readonly Action<ushort, string> _progressReporter;
		private readonly Action<AsperaTransferException> _sessionCompletedCallback;
		private readonly ProcessingToken _token;

		public AsperaProgressListener(Action<ushort, string> progressReporter,
			Action<AsperaTransferException> sessionCompletedCallback,
			Action<SessionStats, FileStats> sessionStateReporter = null,
			ProcessingToken token = null)
		{
			_progressReporter = progressReporter;
			_sessionCompletedCallback = sessionCompletedCallback;
			_sessionStateReporter = sessionStateReporter;
			_token = token;
		}

		public void fileSessionEvent(TransferEvent @event, SessionStats sessionStats, FileStats fileStats)
		{
			// An error ends handling of the event with an exception carrying the session's code
			// and description; the state reporter never sees it.
			if (@event == TransferEvent.SESSION_ERROR)
			{
				var ex = new AsperaTransferException(string.Format("Aspera FASP \"{0}\" occured. Error code: {1} ",
					TransferEvent.SESSION_ERROR, sessionStats.ErrorCode) + string.Format("description: {0}",
					sessionStats.ErrorDescription))
				         {
					         ErrorCode = sessionStats.ErrorCode
				         };

				_sessionCompletedCallback?.Invoke(ex);
				return;
			}

			// A stop is reported as completion with no exception; the caller decides whether that
			// stop counts as success.
			if (@event == TransferEvent.SESSION_STOP)
			{
				_sessionCompletedCallback?.Invoke(null);
				return;
			}

			_sessionStateReporter?.Invoke(sessionStats, fileStats);

			// Events without file statistics still reach the state reporter above but produce no
			// progress.
			if (fileStats == null)
				return;

			_token?.SendHeartbeat();
			_token?.ThrowIfCancellationRequested();

			// The decimal cast keeps the division from truncating to 0. For example, 250 of 1,000
			// bytes gives 25, and an empty file counts as 100.
			var progress = fileStats.sizeBytes == 0
				? (ushort) 100
				: (ushort) (((decimal) fileStats.writtenBytes/fileStats.sizeBytes)*100);
			var progressPrev = _progressTrack.ContainsKey(fileStats.name) ? _progressTrack[fileStats.name] : 0;
			// A repeated 25 for the same file is skipped. Keying by full name keeps files that
			// share a short name apart, though the reporter receives only the short name.
			if (progress <= progressPrev)
				return;

			_progressReporter?.Invoke(progress, Path.GetFileName(fileStats.name));
			_progressTrack[fileStats.name] = progress;
		}
	}
}
