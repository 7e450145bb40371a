/*
 * Runs one console process through the base single-process controller and re-raises its output and
 * error lines as this controller's own events. The process counts as ready only after an output
 * line matches the configured ready pattern, or after any output line when no pattern is set. The
 * readiness flag is cleared before every start, and CheckIsReady requires both that flag and the
 * base check. An exit that happens without a requested stop is reported as unexpected, together
 * with the buffered error output.
 */
using System;
using System.Text.RegularExpressions;
using Jam.ProcessControlling.Processes;

namespace Jam.ProcessControlling.Controllers
{
    public class SingleConsoleProcessController : SingleProcessControllerBase<ControlledConsoleProcess>
    {
        private readonly SingleConsoleProcessControllerConfig m_Configuration;
        public event EventHandler<StringEventArgs> OutputDataReceived;
        public event EventHandler<StringEventArgs> ErrorDataReceived;
        public event EventHandler ReadySignalReceived;

        public bool IsProcessReadySignalReceived { get; private set; }

        public SingleConsoleProcessController(SingleConsoleProcessControllerConfig pConfiguration) : base(pConfiguration)
        {
            m_Configuration = pConfiguration;
        }

        protected override bool InitializeBeforeStart()
        {
            IsProcessReadySignalReceived = false;
            return base.InitializeBeforeStart();
        }

        /// <summary>
        /// Each call builds a new process with a fresh internal Guid and attaches both output
        /// handlers before returning it.
        /// </summary>
        protected override ControlledConsoleProcess CreateControlledProcess()
        {
            var processStartInfo = CreateProcessStartInfo();
            var controlledProcess = new ControlledConsoleProcess(new ControlledConsoleProcessConfig
            {
                InternalProcessId = Guid.NewGuid(),
                ProcessStartInfo = processStartInfo
            });
            controlledProcess.OutputDataReceived += OnControlledProcessOutputDataReceived;
            controlledProcess.ErrorDataReceived += OnControlledProcessErrorDataReceived;
            return controlledProcess;
        }

        protected override bool CheckIsReady()
        {
            // num is 0 only once the ready signal has arrived, so the base check runs only after
            // that.
            int num;
            if (IsProcessReadySignalReceived)
                num = 0;
            else
                num = 1;
            return num == 0 && base.CheckIsReady();
        }

        protected override void OnControlledProcessExited(object pSender, EventArgs pEventArgs)
        {
            // An exit during a requested stop is expected and is not reported.
            if (State == ProcessControllerState.StopRequested)
                return;
            var processErrorOutput = ControlledProcess.FlushErrorMessageBufferToString();
            OnProcessExitedUnexpectedly(processErrorOutput);
        }

        protected virtual void OnControlledProcessOutputDataReceived(object pSender, StringEventArgs pEventArgs)
        {
            // Copying the delegate before the null check keeps a concurrent unsubscribe from
            // nulling it between the check and the call.
            var outputDataReceived = OutputDataReceived;
            if (outputDataReceived != null)
                outputDataReceived(this, pEventArgs);
            // After the first match, later lines are only forwarded, so ReadySignalReceived fires
            // at most once per start.
            if (IsProcessReadySignalReceived)
                return;
            // IsMatch finds the pattern anywhere in the line. For example, the pattern "Listening
            // on \d+" matches "Server Listening on 8080" and marks the process ready.
            if (m_Configuration.ReadySignal != null && !Regex.IsMatch(pEventArgs.Message, m_Configuration.ReadySignal))
                return;
            IsProcessReadySignalReceived = true;
            var readySignalReceived = ReadySignalReceived;
            if (readySignalReceived == null)
                return;
            readySignalReceived(this, EventArgs.Empty);
        }

        protected virtual void OnControlledProcessErrorDataReceived(object pSender, StringEventArgs pEventArgs)
        {
            var errorDataReceived = ErrorDataReceived;
            if (errorDataReceived == null)
                return;
            errorDataReceived(this, pEventArgs);
        }
    }
}
