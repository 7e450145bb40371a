/*
 * Event data that pairs an exception raised in a command worker with a flag telling whether the
 * worker is stopping.
 */
using System;

namespace Jam.Synchronization.CommandQueue.ExceptionHandling
{
    public class CommandWorkerExceptionOccured : EventArgs
    {
        private readonly Exception _occurredException;
        /// <summary>
        /// Both values are set once in the constructor and exposed read-only.
        /// </summary>
        private readonly bool _isStopping;

        public Exception Exception => _occurredException;
        public bool IsStopping => _isStopping;

        public CommandWorkerExceptionOccured(Exception pOccurredException, bool pIsStopping)
        {
            _occurredException = pOccurredException;
            _isStopping = pIsStopping;
        }
    }
}
