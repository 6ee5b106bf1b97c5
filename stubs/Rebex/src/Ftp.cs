// Stand-in for Rebex.Net.Ftp (FTP over TLS client): the members Alsavex calls, handed on to FluentFTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using FluentFTP;
using FluentFTP.Exceptions;

namespace Rebex.Net
{
	public enum SslMode
	{
		None,
		Implicit,
		Explicit
	}

	public enum FtpState
	{
		Disconnected,
		Ready,
		Processing
	}

	public class FtpSettings
	{
		/// <summary>
		/// Of these settings only KeepAliveDuringIdleInterval is applied, in ApplySettings; the
		/// others are stored but never read, whereas Rebex acts on them.
		/// </summary>
		public int KeepAliveDuringIdleInterval { get; set; }
		public bool KeepAliveDuringTransfer { get; set; }
		public int KeepAliveDuringTransferInterval { get; set; }
		public bool PauseBeforeUploadClose { get; set; }
		public bool UseLargeBuffers { get; set; }
	}

	public class FtpItem
	{
		public string Name { get; internal set; }
		public string Path { get; internal set; }
		public bool IsFile { get; internal set; }
		public bool IsDirectory { get; internal set; }
		public long Length { get; internal set; }
		public DateTime? Modified { get; internal set; }
	}

	public class FtpItemCollection : List<FtpItem>
	{
	}

	/// <summary>A negative reply of the FTP server; Code is its three-digit reply code.</summary>
	public class FtpException : Exception
	{
		public FtpException(string message, int code, Exception innerException) : base(message, innerException)
		{
			Code = code;
		}

		public int Code { get; }
	}

	public class FtpTransferProgressChangedEventArgs : EventArgs
	{
		public FtpTransferProgressChangedEventArgs(long bytesTransferred, long bytesTotal)
		{
			ProgressPercentage = bytesTotal > 0 ? Math.Min(100.0, 100.0 * bytesTransferred / bytesTotal) : 100.0;
		}

		public double ProgressPercentage { get; }
	}

	/// <summary>
	/// Connect stores the target, Login opens the FluentFTP session (TLS implicit or explicit, data
	/// connections encrypted, the server certificate accepted as it is). Transfers copy in chunks so
	/// that each chunk raises TransferProgressChanged, and Abort stops the running one.
	/// </summary>
	public class Ftp : IDisposable
	{
		private const int DefaultBufferLength = 0x10000;
		private FtpClient _client;
		private string _host;
		private int _port;
		private SslMode _sslMode;
		private volatile Stream _transfer;
		private volatile bool _aborted;
		private bool _broken;
		private int _timeout = 60000;

		static Ftp()
		{
			// Mono ends TLS quietly unless told to send close_notify, and vsftpd fails uploads without it.
			object monoTls = Type.GetType("Mono.Security.Interface.MonoTlsSettings, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756")
				?.GetProperty("DefaultSettings", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
			monoTls?.GetType().GetProperty("SendCloseNotify", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)?.SetValue(monoTls, true);
		}

		public event EventHandler<FtpTransferProgressChangedEventArgs> TransferProgressChanged;

		public ILogWriter LogWriter { get; set; }
		public FtpSettings Settings { get; } = new FtpSettings();
		public int UploadBufferLength { get; set; } = DefaultBufferLength;
		public bool SecureTransfers { get; set; } = true;

		public int Timeout
		{
			get { return _timeout; }
			set
			{
				_timeout = value;
				if (_client != null) ApplySettings();
			}
		}

		public bool IsConnected => _client != null && _client.IsConnected;

		public FtpState State => !IsConnected ? FtpState.Disconnected : _transfer != null || _broken ? FtpState.Processing : FtpState.Ready;

		public void Connect(string host, SslMode sslMode)
		{
			Connect(host, sslMode == SslMode.Implicit ? 990 : 21, sslMode);
		}

		public void Connect(string host, int port, SslMode sslMode)
		{
			// Only the target is stored here; Rebex's Connect opens the connection and negotiates
			// TLS, while this stub leaves that to Login.
			_host = host;
			_port = port;
			_sslMode = sslMode;
		}

		public void Login(string userName, string password)
		{
			_client?.Dispose();
			_client = new FtpClient(_host, userName, password, _port);
			_client.Config.EncryptionMode = _sslMode == SslMode.Implicit ? FtpEncryptionMode.Implicit
				: _sslMode == SslMode.Explicit ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
			_client.Config.ValidateAnyCertificate = true;
			_client.LegacyLogger = Log;
			ApplySettings();
			_client.Connect();
			_broken = false;
		}

		public void Disconnect() => _client?.Disconnect();

		public void Dispose()
		{
			_client?.Dispose();
			_client = null;
		}

		public void ChangeDirectory(string path) => Execute(() => Client.SetWorkingDirectory(path));

		public FtpItemCollection GetList() => GetItems(Execute(() => Client.GetWorkingDirectory()));

		/// <summary>The items of a directory, or the one item of a file path; empty when nothing is there.</summary>
		public FtpItemCollection GetItems(string path) => Execute(() => ListItems(path));

		private FtpItemCollection ListItems(string path)
		{
			var items = new FtpItemCollection();
			bool isDirectory = Client.DirectoryExists(path);
			if (isDirectory || Client.FileExists(path))
			{
				string filePath = path.StartsWith("/") ? path : Client.GetWorkingDirectory().TrimEnd('/') + "/" + path;
				foreach (FtpListItem item in Client.GetListing(path))
				{
					// Symbolic links are left out of the result here, while Rebex lists them as
					// items of their own.
					if (item.Type == FtpObjectType.Link) continue;
					items.Add(new FtpItem
					{
						Name = item.Name,
						Path = isDirectory ? item.FullName : filePath,
						IsFile = item.Type == FtpObjectType.File,
						IsDirectory = item.Type == FtpObjectType.Directory,
						Length = item.Size,
						Modified = item.Modified == DateTime.MinValue ? (DateTime?) null : item.Modified
					});
				}
			}

			return items;
		}

		public bool DirectoryExists(string path) => Execute(() => Client.DirectoryExists(path));

		public bool FileExists(string path) => Execute(() => Client.FileExists(path));

		/// <summary>FluentFTP answers a refused MKD (550) with false; here it is a negative reply like any other.</summary>
		public void CreateDirectory(string path) => Execute(() =>
		{
			if (!Client.CreateDirectory(path, false))
				throw new FtpCommandException(Client.LastReply);
		});

		public void DeleteFile(string path) => Execute(() => Client.DeleteFile(path));

		public Task<long> PutFileAsync(string localPath, string remotePath)
		{
			return Task.Run(() =>
			{
				using (var source = File.OpenRead(localPath))
				{
					return Transfer(source, () => Client.OpenWrite(remotePath, FtpDataType.Binary, false), source.Length);
				}
			});
		}

		public long AppendFile(Stream sourceStream, string remotePath)
		{
			long length = sourceStream.CanSeek ? sourceStream.Length - sourceStream.Position : 0;
			return Transfer(sourceStream, () => Client.OpenAppend(remotePath, FtpDataType.Binary, false), length);
		}

		public Stream GetDownloadStream(string remotePath, SeekOrigin origin, long offset)
		{
			long size = Execute(() => Client.GetFileSize(remotePath));
			if (origin == SeekOrigin.End) offset = size - offset;
			BeginTransfer(Execute(() => Client.OpenRead(remotePath, FtpDataType.Binary, offset, false)));
			return new DownloadStream(this, offset, size);
		}

		/// <summary>Stops the running transfer; it may be called from any thread.</summary>
		public void Abort()
		{
			Stream transfer = _transfer;
			if (transfer == null) return;
			_aborted = true;
			try
			{
				transfer.Dispose();
			}
			catch (Exception)
			{
			}
		}

		private FtpClient Client
		{
			get
			{
				if (_client == null || !_client.IsConnected) throw new InvalidOperationException("Not connected to the FTP server.");
				if (_transfer != null) throw new InvalidOperationException("Another transfer is in progress.");
				ApplySettings();
				return _client;
			}
		}

		/// <summary>Runs a FluentFTP call, turning a negative server reply into an FtpException with its code.</summary>
		private static T Execute<T>(Func<T> call)
		{
			try
			{
				return call();
			}
			catch (FtpCommandException ex)
			{
				int code;
				int.TryParse(ex.CompletionCode, out code);
				throw new FtpException(ex.Message, code, ex);
			}
		}

		private static void Execute(Action call) => Execute(() =>
		{
			call();
			return 0;
		});

		private void ApplySettings()
		{
			_client.Config.ConnectTimeout = _timeout;
			_client.Config.ReadTimeout = _timeout;
			_client.Config.DataConnectionConnectTimeout = _timeout;
			_client.Config.DataConnectionReadTimeout = _timeout;
			_client.Config.DataConnectionEncryption = SecureTransfers;
			_client.Config.NoopInterval = Settings.KeepAliveDuringIdleInterval * 1000;
		}

		private long Transfer(Stream source, Func<Stream> openRemote, long total)
		{
			BeginTransfer(Execute(openRemote));
			long done = 0;
			bool completed = false;
			try
			{
				var buffer = new byte[UploadBufferLength > 0 ? UploadBufferLength : DefaultBufferLength];
				int read;
				while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
				{
					ThrowIfAborted();
					_transfer.Write(buffer, 0, read);
					done += read;
					OnProgress(done, total);
				}

				completed = true;
			}
			finally
			{
				EndTransfer(completed);
			}

			ThrowIfAborted();
			return done;
		}

		private void BeginTransfer(Stream remote)
		{
			_aborted = false;
			_transfer = remote;
		}

		/// <summary>Closes the data stream and reads the server's final reply; a failed or aborted transfer leaves the session to be reconnected.</summary>
		private void EndTransfer(bool completed)
		{
			Stream transfer = _transfer;
			_transfer = null;
			if (completed && !_aborted)
			{
				transfer?.Dispose();
				FtpReply reply = _client.GetReply();
				if (!reply.Success) throw new FtpException(reply.Code + " " + reply.Message, int.Parse(reply.Code), null);
				return;
			}

			_broken = true;
			try
			{
				transfer?.Dispose();
			}
			catch (Exception)
			{
			}
		}

		private void ThrowIfAborted()
		{
			if (_aborted) throw new OperationCanceledException("The FTP transfer was aborted.");
		}

		private void OnProgress(long done, long total)
		{
			TransferProgressChanged?.Invoke(this, new FtpTransferProgressChangedEventArgs(done, total));
		}

		private void Log(FtpTraceLevel traceLevel, string message)
		{
			ILogWriter writer = LogWriter;
			if (writer == null) return;
			LogLevel level = traceLevel == FtpTraceLevel.Error ? LogLevel.Error
				: traceLevel == FtpTraceLevel.Warn ? LogLevel.Warning
				: traceLevel == FtpTraceLevel.Info ? LogLevel.Info : LogLevel.Debug;
			if (level >= writer.Level && writer.Level != LogLevel.Off)
				writer.Write(level, typeof(Ftp), GetHashCode(), "FTP", message);
		}

		/// <summary>Read side of GetDownloadStream: raises progress per read, and Dispose ends the transfer.</summary>
		private sealed class DownloadStream : Stream
		{
			private readonly Ftp _ftp;
			private readonly long _total;
			private long _position;
			private bool _completed;
			private bool _disposed;

			public DownloadStream(Ftp ftp, long offset, long total)
			{
				_ftp = ftp;
				_position = offset;
				_total = total;
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				_ftp.ThrowIfAborted();
				int read = _ftp._transfer.Read(buffer, offset, count);
				_position += read;
				if (read == 0) _completed = true;
				_ftp.OnProgress(_position, _total);
				return read;
			}

			protected override void Dispose(bool disposing)
			{
				if (!_disposed)
				{
					_disposed = true;
					_ftp.EndTransfer(_completed || _position >= _total);
				}

				base.Dispose(disposing);
			}

			public override bool CanRead => true;
			public override bool CanSeek => false;
			public override bool CanWrite => false;
			public override long Length => _total;

			public override long Position
			{
				get { return _position; }
				set { throw new NotSupportedException(); }
			}

			public override void Flush()
			{
			}

			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();
			public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		}
	}
}
