// Stand-in for the Aspera FASP SDK's job and event types (Aspera.Transfer): only the members Alsavex uses.
using System.Collections.Generic;

namespace Aspera.Transfer
{
	public static class Environment
	{
		/// <summary>The ascp engine path; the stand-in transfers by itself and does not need it.</summary>
		public static void setFaspScpPath(string path)
		{
		}
	}

	public enum TransferEvent
	{
		SESSION_START,
		FILE_START,
		PROGRESS,
		FILE_STOP,
		SESSION_STOP,
		SESSION_ERROR
	}

	/// <summary>FASP_DONE: connected and logged in; FASP_STOP: the source is resolved and the connection setup is over.</summary>
	public enum SessionState
	{
		FASP_CONNECTING,
		FASP_DONE,
		FASP_STOP,
		FASP_TRANSFERRING,
		FASP_FINISHED,
		FASP_FAILED
	}

	public enum FileState
	{
		FASP_FILE_START,
		FASP_FILE_TRANSFERRING,
		FASP_FILE_DONE
	}

	public enum Resume
	{
		NONE,
		SPARSE_CHECKSUM
	}

	public enum OverwritePolicy
	{
		FASP_OVWT_ALWAYS,
		FASP_OVWT_DIFF
	}

	public class XferParams
	{
		public Resume resumeCheck;
		public int tcpPort = 22;
		public OverwritePolicy overwritePolicy = OverwritePolicy.FASP_OVWT_ALWAYS;
	}

	public abstract class FileLocation
	{
		internal readonly List<string> Paths = new List<string>();

		public void addPath(string path)
		{
			Paths.Add(path);
		}
	}

	public class RemoteFileLocation : FileLocation
	{
		public RemoteFileLocation(string host, string user, string password)
		{
			Host = host;
			User = user;
			Password = password;
		}

		internal string Host { get; }
		internal string User { get; }
		internal string Password { get; }
	}

	public class LocalFileLocation : FileLocation
	{
	}

	public class JobOrder
	{
		public JobOrder(FileLocation source, FileLocation destination, XferParams xferParams)
		{
			Source = source;
			Destination = destination;
			Params = xferParams ?? new XferParams();
		}

		internal FileLocation Source { get; }
		internal FileLocation Destination { get; }
		internal XferParams Params { get; }
	}

	public class SessionStats
	{
		public string Id { get; internal set; }
		public SessionState State { get; internal set; }
		public int ErrorCode { get; internal set; }
		public string ErrorDescription { get; internal set; }
	}

	public class FileStats
	{
		/// <summary>The local full path of the file.</summary>
		public string name;
		public FileState state;
		public long sizeBytes;
		public long writtenBytes;
	}

	public interface FileTransferListener
	{
		void fileSessionEvent(TransferEvent transferEvent, SessionStats sessionStats, FileStats fileStats);
	}
}
