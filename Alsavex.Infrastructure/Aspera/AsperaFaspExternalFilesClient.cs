/*
 * Implements the external files client over Aspera FASP, supporting only a connectivity check and
 * a full download of the configured remote path; the write, delete, directory-creation and listing
 * methods throw NotSupportedException. Both supported operations build a job with
 * PrepareTransferJob from the host URI and the stored credentials. Each starts that job on the
 * FASP manager with an AsperaProgressListener and blocks on a ManualResetEvent until the
 * listener's completion callback sets it. Errors raised in the transfer callbacks are captured
 * into a local AsperaTransferException and thrown on the calling thread after the wait. The
 * constructor points the FASP library at the extracted ascp executable before any job can start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Aspera.Transfer;
using Alsavex.Core.FileStorage;
using Alsavex.Core.Logging;
using Alsavex.Core.Processing;
using Alsavex.Core.Validation;

namespace Alsavex.Infrastructure.Aspera
{
	public sealed class AsperaFaspExternalFilesClient : IExternalFilesClient
	{
		private readonly FaspManager _faspManager;
		private readonly Uri _host;
		private readonly string _password;
		private readonly string _username;

		public AsperaFaspExternalFilesClient(Uri host, string username, string password)
		{
			// Reading AsperaToolsLocations.AscpPath runs that class's static constructor first, so
			// ascp and its libraries are extracted beside the application before the FASP library
			// is told where to find it.
			global::Aspera.Transfer.Environment.setFaspScpPath(AsperaToolsLocations.AscpPath);

			_host = host;
			_username = username;
			_password = password;
			_faspManager = FaspManager.getInstance();
			_faspManager.enableFaspDebug(false);
		}

		public void Dispose()
		{
		}

		public void CreateDirectory(string remoteDirectoryPath)
		{
			throw new NotSupportedException();
		}

		public void UploadFile(FileInfo localFile, string relativePath, string fileName, ProcessingToken token)
		{
			throw new NotSupportedException();
		}

		public void WriteFile(string relativeFilePath, string fileContent, ProcessingToken token)
		{
			throw new NotSupportedException();
		}

		public void AppendToFile(string relativeFilePath, string fileContent, ProcessingToken token)
		{
			throw new NotSupportedException();
		}

		public void DeleteFilesInDirectory(string remoteRelativePath, string[] excludedFileEndings)
		{
			throw new NotSupportedException();
		}

		public IEnumerable<ExternalFolderInfo> ListRootDirectories()
		{
			throw new NotSupportedException();
		}

		public void ValidateConnectivityAndDownloadability(bool validateTargetDirectory = false)
		{
			// A remote path ending in '/' is treated as a directory and downloaded into the temp
			// directory itself. Any other path gets a new temp file from GetTempFileName, which
			// the cleanup after the wait deletes; File.Exists is false for the directory, so the
			// temp directory is left alone.
			var testFile = _host.LocalPath.EndsWith("/") ? Path.GetTempPath() : Path.GetTempFileName();

			//this is a test operation, so we don't care about overwrites:
			var job = PrepareTransferJob(_host.LocalPath, testFile);

			var signal = new ManualResetEvent(false);
			AsperaTransferException asperaException = null;
			// The deadline is checked only inside the state callback below, so it takes effect on
			// the first state event after 10 seconds have passed.
			var timeoutTime = DateTimeOffset.Now.Add(TimeSpan.FromSeconds(10));
			// Any other state just returns from the callback, so the probe runs until the session
			// reaches this state, times out, or ends on its own.
			var targetSessionState = validateTargetDirectory ? SessionState.FASP_STOP : SessionState.FASP_DONE;
			_faspManager.startTransfer(job, new AsperaProgressListener(null, e =>
			                                                                 {
				                                                                 // Only the first exception is kept. If the timeout
				                                                                 // or abort branch already set one, a later session
				                                                                 // error or the stop event (null) does not replace
				                                                                 // it, and the wait is released either way.
				                                                                 if (e != null && asperaException == null)
				                                                                 {
					                                                                 asperaException = e;
				                                                                 }
				                                                                 signal.Set();
			                                                                 }, (session, file) =>
			                                                                    {
				                                                                    if (timeoutTime <= DateTimeOffset.Now)
				                                                                    {
					                                                                    asperaException = new AsperaTransferException("Failed to establish connection, operation timed out!")
					                                                                                      {
						                                                                                      ErrorCode = AsperaTransferException.ConnectionTimeout
					                                                                                      };
																						
					                                                                    _faspManager.terminateTransfer(
						                                                                                               session.Id);
					                                                                    // The timeout stays the reason; the abort below
					                                                                    // would report the failed check as success.
					                                                                    return;
				                                                                    }
				
				                                                                    if (session.State != targetSessionState)
				                                                                    {
					                                                                    return;
				                                                                    }
																			
				                                                                    //stop the transfer immediately because we don't need to download that file:
				                                                                    asperaException = new AsperaTransferException("Aborting operation on purpose!")
					                                                                                  {
						                                                                                  ErrorCode = AsperaTransferException.UserAbortedOperation
					                                                                                  };
																					
				                                                                    // Setting the UserAbortedOperation exception before
				                                                                    // terminating marks the stop as deliberate, so the
				                                                                    // outcome check after the wait treats it as success.
				                                                                    _faspManager.terminateTransfer(session.Id);
																					
			                                                                    }));
			// The wait has no timeout of its own; it ends only when the listener's completion
			// callback runs on SESSION_ERROR or SESSION_STOP.
			signal.WaitOne();
			signal.Dispose();

			if (File.Exists(testFile))
				File.Delete(testFile);

			if (asperaException == null || asperaException.ErrorCode == AsperaTransferException.UserAbortedOperation) //if not an exception in initialization, i.e. connectivity problem
			{
				return;
			}

			// A missing remote path is rethrown as IOException with the Aspera exception as inner
			// exception. Every other code, ConnectionTimeout included, is thrown as it is.
			if (asperaException.ErrorCode == AsperaTransferException.FileOrDirectoryNotFound)
			{
				throw new IOException(asperaException.Message, asperaException);
			}

			throw asperaException;
		}

		public List<FileInfo> DownloadEverything(DirectoryInfo targetDirectory, ILocalStorageClient localStorageClient,
			Action<ushort, string> progress, ProcessingToken token, IMeasurementLogger measurementLogger = null, string transactionId = null)
		{
			// The target directory is created before the transfer starts, so the local destination
			// path already exists when the job uses it.
			localStorageClient.CreateDirectory(targetDirectory);

			var result = new List<FileInfo>();
			var job = PrepareTransferJob(_host.LocalPath, targetDirectory.FullName);

			var signal = new ManualResetEvent(false);
			AsperaTransferException asperaException = null;
			// The listener gets no token itself. Cancellation and heartbeats go through the
			// progress lambda, which the listener calls only when a file's percentage rises, so
			// the token is consulted only at those moments.
			_faspManager.startTransfer(job, new AsperaProgressListener(
				(p, n) =>
				{
					token?.ThrowIfCancellationRequested();
					token?.SendHeartbeat();
					progress?.Invoke(p, n);
				},
				e =>
				{
					// Unlike the validation path, a later error replaces an earlier one. The null
					// sent on SESSION_STOP leaves any captured error in place.
					if (e != null)
					{
						asperaException = e;
					}
					signal.Set();
				},
				(session, file) =>
				{
					// Files are collected from state callbacks as each reaches FASP_FILE_DONE,
					// using the name the transfer reports for it.
					if (file != null && file.state == FileState.FASP_FILE_DONE)
					{
						result.Add(new FileInfo(file.name));
					}
				}));
			signal.WaitOne();
			signal.Dispose();
			// When a session error was captured, the list of files completed before it is not
			// returned.
			if (asperaException != null)
				throw asperaException;

			return result;
		}

		/// <summary>
		/// Builds a job with a single path, from the remote host to one local path, authenticated
		/// with the stored username and password. The URI supplies only the host name and port; the
		/// remote path comes from the caller.
		/// </summary>
		private JobOrder PrepareTransferJob(string remoteRelativeFilePath, string target)
		{
			var source = new RemoteFileLocation(_host.Host, _username, _password);
			source.addPath(remoteRelativeFilePath);
			var destination = new LocalFileLocation();
			destination.addPath(target);

			// Uri.Port is -1 when the URI has no port and its scheme has no known default, so such
			// hosts fall back to port 22; an explicit port such as 33001 is used as is.
			var job = new JobOrder(source, destination, new XferParams
			                                            {
				                                            resumeCheck = Resume.SPARSE_CHECKSUM,
				                                            tcpPort = _host.Port <= 0 ? 22 : _host.Port,
				                                            overwritePolicy = OverwritePolicy.FASP_OVWT_DIFF
				                                            //overwriting: if and only if (iff) the timestamps or the file sizes are different
			                                            });

			return (job);
		}
	} //class
}
