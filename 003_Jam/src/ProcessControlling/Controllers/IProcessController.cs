/*
 * Controls one process shown by DisplayName: Start, Stop and Kill each return a bool, and each
 * AndWait variant also waits until the process is ready or has exited.
 */
using System;
using System.Threading;

namespace Jam.ProcessControlling.Controllers
{
    public interface IProcessController
    {
        #region public members

        string DisplayName { get; }

        #endregion

        #region public methods

        bool Start();
        // ReSharper disable once UnusedMemberInSuper.Global
        bool StartAndWaitForReady(TimeSpan pTimeout = default(TimeSpan), CancellationToken pCancellationToken = new CancellationToken());

        bool Stop();
        /// <summary>
        /// The default timeout is TimeSpan.Zero and the default token can never be cancelled; how a
        /// zero timeout is treated is up to the implementer.
        /// </summary>
        bool StopAndWaitForExit(TimeSpan pTimeout = default(TimeSpan), CancellationToken pCancellationToken = new CancellationToken());

        bool Kill();
        bool KillAndWaitForExit(TimeSpan pTimeout = default(TimeSpan), CancellationToken pCancellationToken = new CancellationToken());

        #endregion
    }
}
