/*
 * Runs one background enumeration of network computers and hands its result to every caller who
 * asked while it was running. SpawnThread starts a thread only when no search is flagged running,
 * and otherwise just queues the caller. The thread is given TaskFinished through a
 * ThreadParameter. TaskFinished drains the queue in batches under mSyncRoot and invokes each batch
 * outside the lock, until an empty batch clears the running flag.
 */
using Jam.ComponentModel;
using Jam.Windows;

using System;
using System.Collections.Generic;
using System.Threading;

namespace Jam.Net
{
    public class EnumeratingThread
    {
        public EventHandler AfterEnumerating { get; set; }
        public EventHandler BeforeEnumerating { get; set; }

        private List<FinishedEnumeratingDelegate> GetFinishedEnumeratingDelegates()
        {
            return mFinishedEnumeratingDelegates;
        }

        private void SetFinishedEnumeratingDelegates(List<FinishedEnumeratingDelegate> e)
        {
            mFinishedEnumeratingDelegates = e;
        }

        public void SpawnThread(FinishedEnumeratingDelegate pFinishDelegate)
        {
            lock (mSyncRoot)
            {
                // A new search starts only when no search is flagged running; otherwise the caller is
                // just queued.
                if (mThreadAlive == false)
                {
                    // This must come before the Add, because InitializeThread replaces the list
                    // and would drop an earlier entry; BeforeEnumerating runs while the lock is
                    // held.
                    InitializeThread();
                    GetFinishedEnumeratingDelegates().Add(pFinishDelegate);

                    ParameterizedThreadStart pEnumerating = NetworkBrowser.EnumerateNetworkComputers;
                    ThreadParameter tp = new ThreadParameter();
                    // The thread reports to TaskFinished rather than to the caller, so all queued
                    // callers share one result.
                    tp.FinishedEnumeratingDelegate = new FinishedEnumeratingDelegate(TaskFinished);

                    mEnumeratingThread = new Thread(pEnumerating);
                    mEnumeratingThread.Start(tp);
                }
                else
                    GetFinishedEnumeratingDelegates().Add(pFinishDelegate);
            }
        }

        private void InitializeThread()
        {
            mThreadAlive = true;
            BeforeEnumerating?.Invoke(this, null);

            SetFinishedEnumeratingDelegates(new List<FinishedEnumeratingDelegate>());
        }

        /// <summary>
        /// Loops because callers can be queued while a batch runs. If B joins during A's search,
        /// the first batch is [A,B]; if C joins during that batch, the next is [C]; the next is
        /// empty and ends the search.
        /// </summary>
        private void TaskFinished(SortableBindingList<string> paths)
        {
            while (true)
            {
                List<FinishedEnumeratingDelegate> pending;
                lock (mSyncRoot)
                {
                    pending = GetFinishedEnumeratingDelegates() != null
                        ? new List<FinishedEnumeratingDelegate>(GetFinishedEnumeratingDelegates())
                        : new List<FinishedEnumeratingDelegate>();

                    // Each batch is taken and cleared under the lock, so each queued caller gets
                    // the list exactly once.
                    if (GetFinishedEnumeratingDelegates() != null)
                        GetFinishedEnumeratingDelegates().Clear();

                    if (pending.Count == 0)
                    {
                        // Because the flag is cleared in the same lock as the empty check, a later
                        // SpawnThread starts a new thread and no caller is left queued unserved.
                        mThreadAlive = false;
                        break;
                    }
                }

                foreach (FinishedEnumeratingDelegate d in pending)
                    d(paths);
            }

            // This fires after the flag is cleared, so a new search may already be running.
            AfterEnumerating?.Invoke(this, null);
        }

        #region Private members

        private Thread mEnumeratingThread;
        private bool mThreadAlive;
        private List<FinishedEnumeratingDelegate> mFinishedEnumeratingDelegates;
        private readonly object mSyncRoot = new object();

        #endregion // Private members
    }

    /// <summary>
    /// Carries the completion callback to the thread's start method.
    /// </summary>
    public class ThreadParameter
    {
        public FinishedEnumeratingDelegate FinishedEnumeratingDelegate { get; set; }
    }
}
