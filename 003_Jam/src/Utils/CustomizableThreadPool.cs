/*
 * Runs queued cancellable actions on a fixed set of dedicated threads, coordinated through one
 * monitor on the task queue. Idle workers stand in a line, and only the worker at its head may
 * take the next task, then steps out and rejoins at the tail once the task ends. Each task carries
 * its own cancel flag, which AbortTasks sets on running tasks while discarding the queued ones.
 * Dispose blocks new work, waits for the queue to empty, then releases and joins every worker.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Jam.Utils {
    /// <summary>
    /// Represents a thread pool whose running tasks can be asked to cancel and whose queue is drained before disposal</summary>
    [Obsolete("Adopt or it will be removed. (11.06.15)")]
    public
    class CustomizableThreadPool : IDisposable {
        /// <summary>
        /// Constructor</summary>
        /// <param name="pThreadCount">Number of threads in the pool</param>
        public CustomizableThreadPool(int pThreadCount) : this(pThreadCount, ApartmentState.MTA) {
        }

        /// <summary>
        /// Constructor</summary>
        /// <param name="pThreadCount">Number of threads in the pool</param>
        /// <param name="pApartmentState">
        /// Apartment state of the worker threads</param>
        public CustomizableThreadPool(int pThreadCount, ApartmentState pApartmentState) {
            // The order of this list is the handoff order: with three workers [W0,W1,W2], the
            // first task goes to W0, leaving [W1,W2], and W0 rejoins as [W1,W2,W0] once it
            // finishes.
            m_workers = new LinkedList<Thread>();
            for (int index = 0; index < pThreadCount; index++) {
                Thread worker = new Thread(new ThreadStart(Worker)) { Name = "Worker " + index };
                worker.SetApartmentState(pApartmentState);
                worker.Start();
                m_workers.AddLast(worker);
                // A worker leaves the idle list while it runs a task, so this second list keeps
                // every thread for Dispose to join.
                m_allWorkers.Add(worker);
            }
        }

        /// <summary>
        /// Gets a value indicating whether pool is busy or not
        /// </summary>
        public bool IsBusy {
            get { return m_tasks.Count > 0; }
        }

        /// <summary>
        /// Abort tasks action</summary>
        public void AbortTasks() {
            lock (m_tasks) {
                if (m_disposed) { return; }
                // Cancellation is cooperative: the flag is only set, and a running action stops
                // early only if it reads it. Cleared queued tasks never run.
                foreach (CancellableActionWrapper a in m_RunningTasks) { a.CancelRequestObject.Cancel = true; }
                m_tasks.Clear();
            }
        }

        /// <summary>
        /// Releases all resources used by this object</summary>
        public void Dispose() {
            bool lockTaken = false;
            bool lockWorkTaken = false;
            try {
                // Only the queue count is awaited, so Dispose can return from this wait while the
                // last dequeued tasks are still running; the joins below wait for those.
                Monitor.Enter(m_tasks, ref lockTaken);
                if (m_disposed) { return; }
                GC.SuppressFinalize(this);
                // Set before the wait so no task can be queued while the queue drains.
                m_disallowAdd = true;
                while (m_tasks.Count > 0) {
                    // Woken when a worker dequeues a task and pulses the monitor.
                    Monitor.Wait(m_tasks);
                }
                m_disposed = true;
                // Wakes the waiting workers so they see the disposed flag and return.
                Monitor.PulseAll(m_tasks);
                lockWorkTaken = true;
            }
            finally {
                if (lockTaken) { Monitor.Exit(m_tasks); }
            }
            // Reached without the flag only if this call did not do the drain, in which case there
            // is nothing to join.
            if (!lockWorkTaken) { return; }
            foreach (Thread a in m_allWorkers) { a.Join(); }
        }

        /// <summary>
        /// Queues the taks for process</summary>
        /// <param name="pTask">Action to be queued</param>
        public void QueueTask(CancellableAction pTask) {
            QueueTask(new CancellableActionWrapper(pTask));
        }

        /// <summary>
        /// Queues the taks for process</summary>
        /// <param name="task">Task to be queued</param>
        public void QueueTask(CancellableActionWrapper task) {
            bool lockTaken = false;
            try {
                Monitor.Enter(m_tasks, ref lockTaken);
                // Once Dispose has begun, this check fails first and the caller gets
                // InvalidOperationException.
                if (m_disallowAdd) { throw new InvalidOperationException("This Pool instance is in the process of being disposed, can't add anymore"); }
                if (m_disposed) { throw new ObjectDisposedException("This Pool instance has already been disposed"); }
                m_tasks.AddLast(task);
                // PulseAll rather than Pulse, since only the head worker may take the task and a
                // single pulse could wake a different thread.
                Monitor.PulseAll(m_tasks);
            }
            finally {
                if (lockTaken) { Monitor.Exit(m_tasks); }
            }
        }

        private readonly List<CancellableActionWrapper> m_RunningTasks = new List<CancellableActionWrapper>();
        private readonly LinkedList<CancellableActionWrapper> m_tasks = new LinkedList<CancellableActionWrapper>();
        private readonly LinkedList<Thread> m_workers;
        private readonly List<Thread> m_allWorkers = new List<Thread>();
        private bool m_disallowAdd;
        private bool m_disposed;

        private void Worker() {
            CancellableActionWrapper task;
            while (true) {
                bool lockTaken = false;
                try {
                    Monitor.Enter(m_tasks, ref lockTaken);
                    while (true) {
                        if (m_disposed) { return; }
                        // Workers that are busy or not at the head of the idle list keep waiting.
                        if (m_workers.First == null || !ReferenceEquals(Thread.CurrentThread, m_workers.First.Value)) { Monitor.Wait(m_tasks); continue; }
                        if (m_tasks.Count > 0) { task = m_tasks.First.Value; m_tasks.RemoveFirst(); m_RunningTasks.Add(task); }
                        else { Monitor.Wait(m_tasks); continue; }
                        // Stepping off the head and pulsing lets the next idle worker check for
                        // more tasks.
                        m_workers.RemoveFirst(); Monitor.PulseAll(m_tasks); break;
                    }
                }
                finally {
                    if (lockTaken) { Monitor.Exit(m_tasks); }
                }
                while (true) {
                    try { task.Action(task.CancelRequestObject); }
                    catch (Exception) { }
                    lock (m_tasks) { m_RunningTasks.Remove(task); }
                    break;
                }
                lock (m_tasks) { m_workers.AddLast(Thread.CurrentThread); }
                task = null;
            }
        }
    }

    [Obsolete("Adopt or it will be removed. (11.06.15)")]
    public class CancelRequest {
        private bool m_Cancel;
        public bool Cancel {
            set {
                m_Cancel = value;
            }
            get {
                return m_Cancel;
            }
        }
    }

    [Obsolete("Adopt or it will be removed. (11.06.15)")]
    public class CancellableActionWrapper {
        public CancellableActionWrapper(CancellableAction pAction) { m_Action = pAction; }
        public CancellableAction Action {
            get { return m_Action; }
        }
        public CancelRequest CancelRequestObject {
            get { return m_CancelRequest; }
        }
        private CancellableAction m_Action;
        private readonly CancelRequest m_CancelRequest = new CancelRequest();
    }
}
