using System;

namespace Jam.ProcessControlling.Processes
{
    /// <summary>
    /// An operating system process that a process controller starts, watches and ends.
    /// </summary>
    public interface IControlledProcess : IDisposable
    {
        #region public members

        Guid InternalId { get; }

        ControlledProcessStates State { get; }

        bool IsProcessExitSignalReceived { get; }

        bool IsLifeSpanElapsed { get; }

        /// <summary>
        /// Raised when the process has exited; the value is true when the exit was not requested.
        /// </summary>
        event EventHandler<BoolEventArgs> ProcessExited;

        #endregion

        #region public methods

        bool Start();

        bool Stop();

        bool Kill();

        bool CheckIsRunning();

        bool CheckIsMemoryLimitExceeded();

        #endregion
    }
}
