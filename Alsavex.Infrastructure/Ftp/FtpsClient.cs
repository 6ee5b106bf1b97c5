/*
 * Wraps one lazily created Rebex FTP session secured with TLS behind operations that upload,
 * write, append, delete, list and download. Most operations first call ReconnectIfFaulty, which
 * throws away a session that is not Ready or not connected and builds a new one through
 * CreateFtpClient. Each transfer first sets the shared _fileTransferProgress callback; the
 * progress handler runs it at most about once a minute, and the callback sends a heartbeat and
 * checks for cancellation. Downloads treat the constructor URI's path as one file or as a folder
 * of files, decrypt some files, and compare local and remote sizes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WindowsAzure;
using Rebex;
using Rebex.Net;
using Alsavex.Core;
using Alsavex.Core.Encryption;
using Alsavex.Core.Extensions;
using Alsavex.Core.FileStorage;
using Alsavex.Core.IO;
using Alsavex.Core.Logging;
using Alsavex.Core.Processing;
using Alsavex.Core.Text;
using Alsavex.Infrastructure.Events;

namespace Alsavex.Infrastructure.Ftp
{
	public sealed partial class FtpsClient : IExternalFilesClient
	{
		private readonly Uri _ftpUri;
		private readonly string _username;
		private readonly string _password;
		private readonly CryptoSettings _cryptoSettings;
		/// <summary>
		/// Always read through FtpClient, which creates it on first use; ReconnectIfFaulty replaces
		/// it.
		/// </summary>
		private Rebex.Net.Ftp _ftpClient;
		/// <summary>
		/// One callback shared by all transfers, and each upload or download overwrites it, so only
		/// the newest operation's callback runs.
		/// </summary>
		private Action<ushort> _fileTransferProgress;
		/// <summary>
		/// Starts at the default DateTimeOffset, so the first progress event always gets through.
		/// </summary>
		private DateTimeOffset _nextProgressReport;

		private Rebex.Net.Ftp FtpClient
		{
			// The first read connects and logs in, so it can throw connection or login errors.
			get { return _ftpClient ?? (_ftpClient = CreateFtpClient(_ftpUri, _username, _password)); }
		}

		public FtpsClient(Uri ftpUri, string username, string password, CryptoSettings cryptoSettings = null)
		{
			_ftpUri = ftpUri;
			_username = username;
			_password = password;
			_cryptoSettings = cryptoSettings;
		}

		private void SetNextProgressReportTime()
		{
			_nextProgressReport = DateTimeOffset.Now.AddMinutes(1.0);
		}

		private void TransferProgressChanged(object sender, FtpTransferProgressChangedEventArgs fileTransferProgressEventArgs)
		{
			// Throttle: after a report at 10:00, events at 10:00:20 and 10:00:50 are dropped, and
			// the next event after 10:01 is passed on.
			if (DateTimeOffset.Now <= _nextProgressReport) return;

			if (_fileTransferProgress != null)
			{
				_fileTransferProgress((ushort)fileTransferProgressEventArgs.ProgressPercentage);
			}

			SetNextProgressReportTime();
		}

		private IEnumerable<string> GetFilesInFolder(string remoteRelativeFolder)
		{
			ReconnectIfFaulty();
			// The listing uses the working directory, so the folder is entered here and left again
			// at root below for later calls that use paths relative to root.
			FtpClient.ChangeDirectory(remoteRelativeFolder);
			var fileNames = new List<string>();

			foreach (FtpItem ftpItem in FtpClient.GetList())
			{
				if (ftpItem.IsFile)
				{
					fileNames.Add(ftpItem.Name);
				}
			}

			FtpClient.ChangeDirectory("/");
			return fileNames;
		}

		private ExternalFileInfo GetFileInfo(string absolutePath, string remoteFileName)
		{
			ReconnectIfFaulty();
			// Of the items matching the path, only the first file counts, so a directory alone
			// gives null.
			var fileItem = FtpClient.GetItems(absolutePath.AppendToUrl(remoteFileName)).Cast<FtpItem>().FirstOrDefault(ftpItem => ftpItem.IsFile);

			return fileItem == null
				       ? null
				       : new ExternalFileInfo(fileItem.Path, fileItem.Length, fileItem.Modified);
		}

		public void CreateDirectory(string remoteDirectoryPath)
		{
			ReconnectIfFaulty();

			if (!FtpClient.DirectoryExists(remoteDirectoryPath))
			{
				FtpClient.CreateDirectory(remoteDirectoryPath);
			}
		}

		public void UploadFile(FileInfo localFile, string relativePath, string fileName, ProcessingToken token)
		{
			ReconnectIfFaulty();

			_fileTransferProgress = transferProgress =>
				{
					token.SendHeartbeat();
					token.ThrowIfCancellationRequested();
				};

			// The lambda passed to AwaitAndSendHeartbeats aborts the FTP transfer whenever that
			// helper calls it.
			FtpClient.PutFileAsync(localFile.FullName, relativePath.AppendToUrl(fileName)).AwaitAndSendHeartbeats(token, null, () => FtpClient.Abort()).Await();
		}

		public void WriteFile(string relativeFilePath, string fileContent, ProcessingToken token)
		{
			ReconnectIfFaulty();
			// PutFileAsync takes a local path, so the text goes to a UTF-8 temp file first, and
			// finally deletes that file even when the upload fails.
			string tempFile = Path.GetTempFileName();

			try
			{
				File.WriteAllText(tempFile, fileContent, Encoding.UTF8);
				FtpClient.PutFileAsync(tempFile, relativeFilePath).AwaitAndSendHeartbeats(token, null, () => FtpClient.Abort()).Await();
			}
			finally
			{
				File.Delete(tempFile);
			}
		}

		public void AppendToFile(string relativeFilePath, string fileContent, ProcessingToken token)
		{
			ReconnectIfFaulty();
			// Retry.Execute reruns the append when ShouldRetry accepts the failure, and each
			// attempt builds a new stream so that it starts again from the first byte; null
			// content appends nothing.
			Retry.Execute(() =>
				{
					using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(fileContent ?? string.Empty)))
					{
						FtpClient.AppendFile(memoryStream, relativeFilePath);
					}
				}, ShouldRetry, 5, 250, null);
		}

		public void DeleteFilesInDirectory(string remoteRelativePath, string[] excludedFileEndings)
		{
			ReconnectIfFaulty();

			// Endings are matched ignoring case, so excluding ".log" keeps "RUN.LOG"; an empty
			// array deletes every file, and subfolders are never touched.
			foreach (var file in GetFilesInFolder(remoteRelativePath)
				.Where(file => !excludedFileEndings.Any(extension => file.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase))))
			{
				FtpClient.DeleteFile(remoteRelativePath.AppendToUrl(file));
			}
		}

		public IEnumerable<ExternalFolderInfo> ListRootDirectories()
		{
			ReconnectIfFaulty();

			// This is an iterator, so the connection check runs on the first enumeration, not when
			// the method is called.
			foreach (FtpItem item in FtpClient.GetItems("/"))
			{
				if (item.IsDirectory)
					yield return new ExternalFolderInfo(item.Name, item.Length);
			}
		}

		public void ValidateConnectivityAndDownloadability(bool validateTargetDirectory = false)
		{
			ReconnectIfFaulty();
			// Without the flag only the connection is checked.
			if (!validateTargetDirectory) return;

			string relativePath = ExtractRelativePath();

			if (!FileExists(relativePath) && !DirectoryExists(relativePath))
				throw new IOException("No such file or directory found!");
		}

		private string ExtractRelativePath() => Uri.UnescapeDataString(_ftpUri.AbsolutePath.Trim('/'));

		public List<FileInfo> DownloadEverything(DirectoryInfo targetDirectory, ILocalStorageClient localStorageClient,
			Action<ushort, string> progress, ProcessingToken token, IMeasurementLogger measurementLogger = null, string transactionId = null)
		{
			string relativePath = ExtractRelativePath();
			var downloadedFiles = new List<FileInfo>();

			// A file takes precedence over a folder of the same path; when neither exists the list
			// comes back empty.
			if (FileExists(relativePath))
			{
				Tuple<string, string> pathAndFileName = GetRelativePathAndFileName(relativePath);
				downloadedFiles.Add(DownloadSingleFile(targetDirectory, localStorageClient, progress, token, pathAndFileName.Item1, pathAndFileName.Item2));
			}
			else if (DirectoryExists(relativePath))
			{
				foreach (string filename in GetFilesInFolder(relativePath))
				{
					downloadedFiles.Add(DownloadSingleFile(targetDirectory, localStorageClient, progress, token, relativePath, filename));
				}
			}

			return downloadedFiles;
		}

		private Tuple<string, string> GetRelativePathAndFileName(string path)
		{
			string filename = Path.GetFileName(path) ?? string.Empty;
			// "data/in/a.csv" gives 13 - 5 - 1 = 7, so "data/in" and "a.csv"; a bare "a.csv" gives
			// Math.Max(0, -1) = 0, so an empty folder.
			string remoteDir = path.Substring(0, Math.Max(0, path.Length - filename.Length - 1));
			return new Tuple<string, string>(remoteDir, filename);
		}

		private FileInfo DownloadSingleFile(DirectoryInfo targetDirectory, ILocalStorageClient localStorageClient,
			Action<ushort, string> progress, ProcessingToken token, string relativePath, string filename)
		{
			// Wraps the progress callback so that each report carries the name of the file.
			return DownloadFile(targetDirectory, relativePath, filename, localStorageClient, token,
				p => progress(p, filename));
		}

		public void Dispose()
		{
			// Unhooks the handler so that the released client no longer calls into this instance.
			FtpClient.TransferProgressChanged -= TransferProgressChanged;
			FtpClient.Dispose();
		}

		private bool FileExists(string remoteFilePath)
		{
			ReconnectIfFaulty();
			return FtpClient.FileExists(remoteFilePath);
		}

		private bool DirectoryExists(string remoteRelativeFolderPath)
		{
			ReconnectIfFaulty();
			return FtpClient.DirectoryExists(remoteRelativeFolderPath);
		}

		private FileInfo DownloadFile(DirectoryInfo workingDirectory, string relativePath, string fileName,
			ILocalStorageClient localStorage,
			ProcessingToken token, Action<ushort> progress = null)
		{
			ReconnectIfFaulty();
			ExternalFileInfo externalFileInfo = GetFileInfo(relativePath, fileName);
			FileInfo file = localStorage.GetNewFileInfo(workingDirectory, fileName);

			// The target folder must exist before the FileStream below opens the file in it.
			localStorage.CreateDirectory(workingDirectory);

			_fileTransferProgress = downloadProgress =>
				{
					token.SendHeartbeat();
					token.ThrowIfCancellationRequested();

					if (progress != null)
						progress(downloadProgress);
				};

			// Only files that are not .txt or .log are decrypted, and only when the settings carry
			// a key and an IV.
			bool decryptFile = ShouldDecryptFile(externalFileInfo.FullRelativeFilePath) && _cryptoSettings!=null && _cryptoSettings.HasKeyAndIv;

			using (Stream remoteStream = FtpClient.GetDownloadStream(externalFileInfo.FullRelativeFilePath, SeekOrigin.Begin, 0))
			{
				using (var localStream = new FileStream(file.FullName, FileMode.OpenOrCreate, FileAccess.Write))
				{
					if (decryptFile)
					{
						new KeyIvCryptoService(_cryptoSettings.Key, _cryptoSettings.Iv).DecryptStream(remoteStream, localStream, token).Await();
					}
					else
					{
						remoteStream.CopyToAsync(localStream).AwaitAndSendHeartbeats(token, null, () => FtpClient.Abort()).Await();
					}
				}
			}

			// Throttled events can skip the end of the transfer, so completion is reported
			// explicitly.
			if (progress != null)
				progress(100);

			FileInfo localIoFile = localStorage.GetFileInfo(file.FullName);

			// Skipped for decrypted files, whose length may differ from the remote encrypted size,
			// and when the remote size is unknown.
			if (externalFileInfo.Size.HasValue && localIoFile.Length != externalFileInfo.Size.Value && !decryptFile)
			{
				throw new IOException(
					$"The file \"{localIoFile.Name}\" has a local size of " +
					$"{localIoFile.Length.ToBytesString()} which differs " +
					$"from it's remote version which has a size of {externalFileInfo.Size.Value.ToBytesString()}!");
			}

			return localIoFile;
		}

		private void ReconnectIfFaulty()
		{
			// Any state other than Ready, or a lost connection, counts as faulty.
			if (FtpClient.State != FtpState.Ready || !FtpClient.IsConnected)
			{
				try
				{
					FtpClient.Abort();
					FtpClient.Disconnect();
				}
				catch (Exception)
				{
				}
				finally
				{
					// Dispose unhooks the progress handler and frees the old client also when the
					// dead session's Abort or Disconnect failed, so a fresh client can be built anyway.
					this.Dispose();
				}

				// A new client is connected and logged in in place of the released one.
				_ftpClient = CreateFtpClient(_ftpUri, _username, _password);
			}
		}

		private Rebex.Net.Ftp CreateFtpClient(Uri ftpUri, string username, string password)
		{
			var ftpClient = new Rebex.Net.Ftp();
			ftpClient.LogWriter = new RebexLogToWarningsWriter(ftpClient, LogLevel.Warning);

			ftpClient.TransferProgressChanged += TransferProgressChanged;

			// The scheme "ftpes" selects explicit TLS, and any other scheme, "ftps" for example,
			// selects implicit TLS.
			SslMode sslMode = (ftpUri.Scheme == "ftpes" ? SslMode.Explicit : SslMode.Implicit);

			try
			{
				// Uri reports -1 when a scheme has no known default port, and then the library's
				// default port is used.
				if (ftpUri.Port > 0)
				{
					ftpClient.Connect(ftpUri.Host, ftpUri.Port, sslMode);
				}
				else
				{
					ftpClient.Connect(ftpUri.Host, sslMode);
				}

				ftpClient.Login(username, password);
			}
			catch (Exception)
			{
				// A client that failed to connect or log in is released, since nothing keeps it.
				ftpClient.TransferProgressChanged -= TransferProgressChanged;
				ftpClient.Dispose();
				throw;
			}

			ftpClient.SecureTransfers = true;
			// Five minutes expressed in milliseconds is 300000.
			ftpClient.Timeout = (int) TimeSpan.FromMinutes(5).TotalMilliseconds;
			ftpClient.Settings.KeepAliveDuringIdleInterval = 60;
			ftpClient.Settings.KeepAliveDuringTransfer = true;
			ftpClient.Settings.KeepAliveDuringTransferInterval = 60;
			ftpClient.Settings.PauseBeforeUploadClose = true;
			ftpClient.Settings.UseLargeBuffers = true;
			// 0x40000 bytes is 256 KiB.
			ftpClient.UploadBufferLength = 0x40000;

			return ftpClient;
		}

		private static bool ShouldDecryptFile(string relativeFilePath)
		{
			// Case is ignored, so "REPORT.TXT" also stays undecrypted.
			return !relativeFilePath.EndsWith(".txt", true, CultureInfo.InvariantCulture)
					&& !relativeFilePath.EndsWith(".log", true, CultureInfo.InvariantCulture);
		}
	}
}
