/*
 * Contract for a process wrapper that can be started, killed and disposed. It exposes identity,
 * lifecycle state, memory use, and flags for memory limit and lifespan.
 */
using System;

namespace Jam.Synchronization.ProcessManagement.ManagedProcesses
{
    public interface IManagedProcess : IDisposable
    {
        Guid InternalId { get; }
        ManagedProcessStates State { get; }
        DateTime CreationDateTime { get; }
        double CurrentPhysicalMemoryUsageInMb { get; }
        bool IsMemoryLimitExceeded { get; }
        bool IsCurrentlyRunning { get; }
        bool HasProcessExited { get; }
        bool IsLifeSpanElapsed { get; }

        /// <summary>
        /// Returns whether the start succeeded instead of throwing.
        /// </summary>
        bool Start();
        void ForceRefreshProcessMetaInformation();
        void Kill();
    }

    /// <summary>
    /// Lifecycle stages of a managed process.
    /// </summary>
    public enum ManagedProcessStates
    {
        Created,
        Spawned,
        ShuttingDown
    }
}
