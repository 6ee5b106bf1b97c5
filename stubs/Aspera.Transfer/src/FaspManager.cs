// Stand-in for the Aspera FASP SDK's FaspManager: a real FASP engine cannot be had, so each session
// copies from a folder on this machine that plays the Aspera server, keeping the SDK's event order.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Aspera.Transfer
{
	/// <summary>
	/// The server's folder is the ASPERA_SERVER_ROOT environment variable (default /srv/aspera): user U
	/// logs in with the first line of {root}/U.password and sees {root}/U as "/". Only 127.0.0.1 and
	/// localhost are served. Every session ends with exactly one SESSION_STOP or SESSION_ERROR.
	/// </summary>
	public sealed class FaspManager
	{
		public const int ConnectionFailed = 13;
		public const int AuthenticationFailed = 14;
		public const int TransferAborted = 28;
		public const int FileOrDirectoryNotFound = 43;
		public const int InvalidParameter = 44;

		private const int ChunkSize = 0x40000;
		private static readonly FaspManager Instance = new FaspManager();
		private readonly ConcurrentDictionary<string, bool> _terminated = new ConcurrentDictionary<string, bool>();

		private FaspManager()
		{
		}

		public static FaspManager getInstance() => Instance;

		public void enableFaspDebug(bool enable)
		{
		}

		/// <summary>Starts the session on a background thread and returns its id at once.</summary>
		public string startTransfer(JobOrder order, FileTransferListener listener)
		{
			var session = new SessionStats {Id = Guid.NewGuid().ToString(), State = SessionState.FASP_CONNECTING};
			_terminated[session.Id] = false;
			new Thread(() => Run(order, listener, session)) {IsBackground = true, Name = "FASP " + session.Id}.Start();
			return session.Id;
		}

		public void terminateTransfer(string sessionId)
		{
			if (_terminated.ContainsKey(sessionId)) _terminated[sessionId] = true;
		}

		private void Run(JobOrder order, FileTransferListener listener, SessionStats session)
		{
			try
			{
				Transfer(order, listener, session);
				session.State = SessionState.FASP_FINISHED;
			}
			catch (Exception ex)
			{
				session.State = SessionState.FASP_FAILED;
				session.ErrorCode = (ex as FaspException)?.Code ?? InvalidParameter;
				session.ErrorDescription = ex.Message;
			}

			bool unused;
			_terminated.TryRemove(session.Id, out unused);
			try
			{
				listener.fileSessionEvent(session.State == SessionState.FASP_FINISHED ? TransferEvent.SESSION_STOP : TransferEvent.SESSION_ERROR, session, null);
			}
			catch (Exception)
			{
				// The session is over either way; a failing listener must not end the process.
			}
		}

		private void Transfer(JobOrder order, FileTransferListener listener, SessionStats session)
		{
			var remote = order.Source as RemoteFileLocation;
			// The SDK's FaspManager also uploads from a local location to a remote one. Here only
			// remote-to-local downloads pass, and any other order ends the session with
			// InvalidParameter.
			if (remote == null || !(order.Destination is LocalFileLocation))
				throw new FaspException(InvalidParameter, "Only downloads from a remote location to a local one are supported.");
			if (order.Params.tcpPort <= 0 || order.Params.tcpPort > 65535)
				throw new FaspException(InvalidParameter, "Invalid TCP port " + order.Params.tcpPort + ".");
			// The SDK connects to any reachable host. Here every other host fails at once with
			// ConnectionFailed, before any SESSION_START is raised.
			if (!new[] {"127.0.0.1", "localhost", "::1", "[::1]"}.Contains(remote.Host, StringComparer.OrdinalIgnoreCase))
				throw new FaspException(ConnectionFailed, "Cannot connect to host " + remote.Host + ".");

			string root = System.Environment.GetEnvironmentVariable("ASPERA_SERVER_ROOT") ?? "/srv/aspera";
			string home = Path.Combine(root, remote.User ?? string.Empty);
			string passwordFile = home + ".password";
			if (string.IsNullOrEmpty(remote.User) || !Directory.Exists(home) || !File.Exists(passwordFile)
			    || File.ReadLines(passwordFile).FirstOrDefault() != remote.Password)
				throw new FaspException(AuthenticationFailed, "Authentication failed for user " + remote.User + ".");

			Raise(listener, TransferEvent.SESSION_START, session, SessionState.FASP_DONE, null);

			string destination = order.Destination.Paths.Single();
			var files = new List<Tuple<FileInfo, string>>();
			foreach (string remotePath in order.Source.Paths)
			{
				string source = Path.GetFullPath(Path.Combine(home, remotePath.TrimStart('/')));
				if (!source.StartsWith(Path.GetFullPath(home), StringComparison.Ordinal))
					throw new FaspException(FileOrDirectoryNotFound, "No such file or directory: " + remotePath);
				if (File.Exists(source))
				{
					string target = Directory.Exists(destination) ? Path.Combine(destination, Path.GetFileName(source)) : destination;
					files.Add(Tuple.Create(new FileInfo(source), target));
				}
				else if (Directory.Exists(source))
				{
					files.AddRange(new DirectoryInfo(source).EnumerateFiles("*", SearchOption.AllDirectories)
						.Select(f => Tuple.Create(f, Path.Combine(destination, f.FullName.Substring(source.TrimEnd('/').Length + 1)))));
				}
				else
				{
					throw new FaspException(FileOrDirectoryNotFound, "No such file or directory: " + remotePath);
				}
			}

			Raise(listener, TransferEvent.PROGRESS, session, SessionState.FASP_STOP, null);
			session.State = SessionState.FASP_TRANSFERRING;
			foreach (var file in files)
				Copy(file.Item1, file.Item2, order.Params.overwritePolicy, listener, session);
		}

		/// <summary>Copies one file in chunks with a PROGRESS event per chunk and one FILE_STOP when it is done.</summary>
		private void Copy(FileInfo source, string target, OverwritePolicy policy, FileTransferListener listener, SessionStats session)
		{
			var stats = new FileStats {name = Path.GetFullPath(target), sizeBytes = source.Length, state = FileState.FASP_FILE_START};
			Raise(listener, TransferEvent.FILE_START, session, session.State, stats);

			var existing = new FileInfo(stats.name);
			bool same = existing.Exists && existing.Length == source.Length && existing.LastWriteTimeUtc == source.LastWriteTimeUtc;
			if (!same || policy != OverwritePolicy.FASP_OVWT_DIFF)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(stats.name));
				using (var input = source.OpenRead())
				using (var output = new FileStream(stats.name, FileMode.Create, FileAccess.Write))
				{
					var buffer = new byte[ChunkSize];
					int read;
					stats.state = FileState.FASP_FILE_TRANSFERRING;
					while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, read);
						stats.writtenBytes += read;
						if (stats.writtenBytes < stats.sizeBytes)
							Raise(listener, TransferEvent.PROGRESS, session, session.State, stats);
					}
				}

				File.SetLastWriteTimeUtc(stats.name, source.LastWriteTimeUtc);
			}

			stats.writtenBytes = stats.sizeBytes;
			stats.state = FileState.FASP_FILE_DONE;
			Raise(listener, TransferEvent.FILE_STOP, session, session.State, stats);
		}

		/// <summary>Hands an event to the listener; a terminated session or a failing listener ends the session.</summary>
		private void Raise(FileTransferListener listener, TransferEvent transferEvent, SessionStats session, SessionState state, FileStats file)
		{
			ThrowIfTerminated(session);
			session.State = state;
			try
			{
				listener.fileSessionEvent(transferEvent, session, file);
			}
			catch (Exception ex)
			{
				throw new FaspException(TransferAborted, "The transfer was stopped by the listener: " + ex.Message);
			}

			ThrowIfTerminated(session);
		}

		private void ThrowIfTerminated(SessionStats session)
		{
			bool terminated;
			if (_terminated.TryGetValue(session.Id, out terminated) && terminated)
				throw new FaspException(TransferAborted, "The transfer was terminated by the user.");
		}

		private sealed class FaspException : Exception
		{
			public FaspException(int code, string message) : base(message)
			{
				Code = code;
			}

			public int Code { get; }
		}
	}
}
