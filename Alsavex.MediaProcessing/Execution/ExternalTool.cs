using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Alsavex.Core.Processing;
using Alsavex.Core.Validation;

namespace Alsavex.MediaProcessing.Execution
{
	/// <summary>
	/// One run of an external program. Each of its streams is handed to its consumer or provider
	/// on a thread of its own.
	/// </summary>
	class ExternalTool
	{
		private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromMinutes(1);
		private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(200);

		public string ExecutablePath { get; set; }
		public string Arguments { get; set; }
		public ExternalToolResultHeuristics ResultHeuristics { get; set; } = ExternalToolResultHeuristics.Default;
		public Action<Stream> StandardOutputConsumer { get; set; }
		public Action<Stream> StandardErrorConsumer { get; set; }
		public Action<Stream> StandardInputProvider { get; set; }

		public Instance Start()
		{
			Validator.Argument.ValidateIsNotNullOrEmpty(ExecutablePath, nameof(ExecutablePath));
			var process = new Process
			{
				StartInfo = new ProcessStartInfo(ExecutablePath, Arguments ?? string.Empty)
				{
					UseShellExecute = false,
					CreateNoWindow = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					RedirectStandardInput = StandardInputProvider != null
				}
			};
			process.Start();
			return new Instance(process, this);
		}

		/// <summary>
		/// Waits for the tool to end while sending heartbeats; kills it and throws on cancellation
		/// or timeout. A non-zero exit code is returned, not thrown.
		/// </summary>
		public ExternalToolResult Execute(TimeSpan timeout, ProcessingToken token)
		{
			using (var instance = Start())
			{
				var lastHeartbeat = DateTime.UtcNow;
				while (!instance.WaitForExit(PollInterval))
				{
					if (token.CancellationToken.IsCancellationRequested)
					{
						instance.Kill();
						token.ThrowIfCancellationRequested();
					}
					if (DateTime.UtcNow - instance.StartTime > timeout)
					{
						instance.Kill();
						throw new TimeoutException($"{ExecutablePath} did not finish within {timeout}.");
					}
					if (DateTime.UtcNow - lastHeartbeat >= HeartbeatInterval)
					{
						token.SendHeartbeat();
						lastHeartbeat = DateTime.UtcNow;
					}
				}
				return instance.GetResult(timeout);
			}
		}

		/// <summary>
		/// A started tool.
		/// </summary>
		public sealed class Instance : IDisposable
		{
			private readonly Process _process;
			private readonly ExternalToolResultHeuristics _heuristics;
			private readonly List<Thread> _readers = new List<Thread>();
			private readonly CountingStream _standardError;

			internal Instance(Process process, ExternalTool tool)
			{
				_process = process;
				_heuristics = tool.ResultHeuristics ?? ExternalToolResultHeuristics.Default;
				StartTime = DateTime.UtcNow;
				_standardError = new CountingStream(process.StandardError.BaseStream);
				_readers.Add(StartThread(tool.StandardOutputConsumer ?? Drain, process.StandardOutput.BaseStream));
				_readers.Add(StartThread(tool.StandardErrorConsumer ?? Drain, _standardError));
				// The input stream stays open after the provider returns: whoever it is handed to
				// closes it to signal the end of input.
				if (tool.StandardInputProvider != null)
					StartThread(tool.StandardInputProvider, process.StandardInput.BaseStream);
			}

			public DateTime StartTime { get; }

			public bool WaitForExit(TimeSpan timeout)
			{
				return _process.WaitForExit((int)Math.Min(int.MaxValue, timeout.TotalMilliseconds));
			}

			public void Kill()
			{
				try
				{
					if (!_process.HasExited)
						_process.Kill();
				}
				catch (InvalidOperationException)
				{
					// Ended meanwhile.
				}
			}

			/// <summary>
			/// Waits for the tool and for its output to be read to the end.
			/// </summary>
			public ExternalToolResult GetResult(TimeSpan timeout)
			{
				if (!WaitForExit(timeout))
				{
					Kill();
					throw new TimeoutException($"{_process.StartInfo.FileName} did not finish within {timeout}.");
				}
				_process.WaitForExit();
				_readers.ForEach(t => t.Join());
				return new ExternalToolResult
				{
					ExitCode = _process.ExitCode,
					Duration = DateTime.UtcNow - StartTime,
					Succeeded = _process.ExitCode == 0 && (_heuristics.StandardErrorIsNotError || _standardError.BytesRead == 0)
				};
			}

			public void Dispose()
			{
				_process.Dispose();
			}

			private static Thread StartThread(Action<Stream> action, Stream stream)
			{
				var thread = new Thread(() => action(stream)) { IsBackground = true };
				thread.Start();
				return thread;
			}

			private static void Drain(Stream stream)
			{
				stream.CopyTo(Stream.Null);
			}
		}

		/// <summary>
		/// Counts what is read through it, so output written to standard error is known.
		/// </summary>
		private sealed class CountingStream : Stream
		{
			private readonly Stream _inner;

			public CountingStream(Stream inner)
			{
				_inner = inner;
			}

			public long BytesRead { get; private set; }

			public override int Read(byte[] buffer, int offset, int count)
			{
				var read = _inner.Read(buffer, offset, count);
				BytesRead += read;
				return read;
			}

			public override bool CanRead => true;
			public override bool CanSeek => false;
			public override bool CanWrite => false;
			public override long Length => throw new NotSupportedException();
			public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();
			public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		}
	}
}
