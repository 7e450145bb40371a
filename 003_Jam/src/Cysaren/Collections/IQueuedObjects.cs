using System;

namespace Jam.Collections
{
    /// <summary>
    /// An object whose operation <see cref="MessageQueue{T}"/> performs and, when it fails, retries.
    /// </summary>
    public interface IQueuedObjects
    {
        /// <summary>
        /// Performs the operation; an exception marks it as failed.
        /// </summary>
        void PerformOperation();

        /// <summary>
        /// Told of a failure of the operation, or that the queue gives the object up.
        /// </summary>
        void FailureReporting(Exception pException);
    }
}
