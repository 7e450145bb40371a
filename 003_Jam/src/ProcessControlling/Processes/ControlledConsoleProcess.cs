using System;
using System.Diagnostics;
using System.Text;
using Jam.Collections;

namespace Jam.ProcessControlling.Processes
{
	/// <summary> This class offers a ControlledElement that wraps around a System.Diagnostics.Process object. </summary>
	public class ControlledConsoleProcess : ControlledProcessBase
	{
		public new event EventHandler<StringEventArgs> OutputDataReceived;
		public new event EventHandler<StringEventArgs> ErrorDataReceived;

		public FixedSizeConcurrentQueue<string> ProcessErrorMessageBuffer { get; }

		private static readonly TimeSpan StopWaitTime = TimeSpan.FromSeconds(2);

		#region Initialization

		public ControlledConsoleProcess(ControlledConsoleProcessConfig pConfig)
			: base(pConfig)
		{
			this.ProcessErrorMessageBuffer = new FixedSizeConcurrentQueue<string>(pConfig.ConsoleErrorBufferSize);
		}

		#endregion

		#region Control Process

		public override bool Start()
		{
			if (!base.Start())
				return false;

			// Handlers are attached only after the base start succeeds, so a failed start leaves
			// no subscriptions behind.
			this.Process.OutputDataReceived += OutputDataReceivedHandler;
			this.Process.ErrorDataReceived += ErrorDataReceivedHandler;
			// Asynchronous line reading begins after both handlers are attached, so no early lines
			// are missed.
			this.Process.BeginErrorReadLine();
			this.Process.BeginOutputReadLine();

			return true;
		}

		/// <summary>
		/// Asks the console program to end by closing its standard input (when it is redirected),
		/// waits briefly and kills it if it is still running.
		/// </summary>
		public override bool Stop()
		{
			if (!CheckIsRunning())
				return true;

			this.State = ControlledProcessStates.ShuttingDown;
			if (this.Process.StartInfo.RedirectStandardInput)
			{
				try
				{
					this.Process.StandardInput.Close();
				}
				catch (InvalidOperationException) { }
				catch (System.IO.IOException) { }
			}

			if (this.Process.WaitForExit((int)StopWaitTime.TotalMilliseconds))
				return true;

			return Kill();
		}

		protected override void OnProcessExitedHandler(object pSender, EventArgs pE)
		{
			// Waits until the asynchronous readers have reached the end of both streams, so the
			// last lines are still delivered before the handlers are detached. A child that keeps
			// the streams open is waited for no longer than a stop.
			System.Threading.Tasks.Task.Run(() => this.Process.WaitForExit()).Wait(StopWaitTime);
			this.Process.OutputDataReceived -= OutputDataReceivedHandler;
			this.Process.ErrorDataReceived -= ErrorDataReceivedHandler;
			// Cancelling throws InvalidOperationException when no asynchronous read is running,
			// which is ignored here.
			try
			{
				this.Process.CancelOutputRead();
			}
			catch (InvalidOperationException) { }

			try
			{
				this.Process.CancelErrorRead();
			}
			catch (InvalidOperationException) { }

			base.OnProcessExitedHandler(pSender, pE);
		}

		#endregion

		#region Message Processing

		public string FlushErrorMessageBufferToString()
		{
			var stringBuilder = new StringBuilder();
			// Drains the buffer, so a second call returns only lines queued since the first.
			while (!this.ProcessErrorMessageBuffer.IsEmpty)
			{
				if (this.ProcessErrorMessageBuffer.TryDequeue(out string message))
					stringBuilder.AppendLine(message);
			}

			return stringBuilder.ToString();
		}

		#endregion

		#region Event Handler

		protected virtual void ErrorDataReceivedHandler(object pSender, DataReceivedEventArgs pEventArgs)
		{
			// A null line marks the end of the stream and is neither buffered nor raised.
			if (pEventArgs.Data == null)
				return;

			this.ProcessErrorMessageBuffer.Enqueue(pEventArgs.Data);
			ErrorDataReceived?.Invoke(this, new StringEventArgs(pEventArgs.Data));
		}

		protected virtual void OutputDataReceivedHandler(object pSender, DataReceivedEventArgs pEventArgs)
		{
			if (pEventArgs.Data == null)
				return;

			// The sender passed on is the underlying process, not this wrapper, unlike
			// ErrorDataReceived.
			this.OutputDataReceived?.Invoke(pSender, new StringEventArgs(pEventArgs.Data));
		}

		#endregion
	}
}
