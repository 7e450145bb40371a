/*
 * Loads Windows event log records into an observable list for a WPF view, reading them newest
 * first in batches on background tasks, and keeps the list current through a watcher that inserts
 * each new record at the head. ReadNextEventLogEntriesAsync creates the reader once and reads one
 * batch on a long-running task. _LoadBatchAsync appends that batch through the UI dispatcher, then
 * loads each entry's details on another long-running task and raises LoadingDetailsCompleted. A
 * continuation then clears the busy flag and restores the cursor. The query object is shared, and
 * the reader and the watcher each set its direction just before they are created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Jam.Forms;
using Jam.Observables;


namespace Jam.Diagnostics.Logging.WindowsEventLog
{
    /// <summary>
    /// T must have a parameterless constructor and a settable Record, and it supplies
    /// LoadAllDetails, which is called for each entry read in a batch.
    /// </summary>
    public class EventLogHandler<T, TData> : ObservableObject, IDisposable where T : EventLogEntryBase<TData>, new()
    {
        private readonly EventLog _eventLog;
        private readonly EventLogQuery _eventLogQuery;
        /// <summary>
        /// Captured from the constructing thread and used for every list update made on behalf of
        /// the reader and the watcher, so the handler should be constructed on the UI thread.
        /// </summary>
        private readonly Dispatcher _uiDispatcher;

        private bool _fullyRead;                                 // True once the reader has reached the end of the log
        /// <summary>
        /// A plain bool. ReadNextEventLogEntriesAsync sets it and ContinueReading clears it once a
        /// read finishes.
        /// </summary>
        private bool _readingEntries;                            // True while entries are being read
        private EventLogReader _eventLogReader;                  // Reads Windows Event Log entries
        private EventLogWatcher _eventWatcher;                   // Continuously monitors the Windows Event Log for new entries

        /// <summary>
        /// Backing delegates for the custom event accessors below, which update them without a
        /// lock.
        /// </summary>
        private EventHandler<EventArgs<List<T>>> _entriesAdded;
        private EventHandler<EventArgs<int>> _entriesCountChanged;
        private EventHandler _entriesRemoved;
        private EventHandler<EventArgs<List<T>>> _loadingDetailsCompleted;
        private List<T> _entries = new List<T>();


        #region Constructors

        public EventLogHandler(EventLogQuery pQuery, string pEventLogName)
        {
            _eventLogQuery = pQuery;
            _eventLog = new EventLog(pEventLogName);
            _uiDispatcher = Dispatcher.CurrentDispatcher;
        }

        #endregion

        #region Properties

        public event EventHandler<EventArgs<List<T>>> EntriesAdded
        {
            add
            {
                // Lock-free add: snapshot the delegate, build the combined delegate, and swap it
                // in only if the field still holds the snapshot; if another thread changed it
                // first, CompareExchange returns the newer value and the loop retries with it.
                EventHandler<EventArgs<List<T>>> xEventHandler = _entriesAdded;
                EventHandler<EventArgs<List<T>>> xOriginal;
                do
                {
                    xOriginal = xEventHandler;
                    xEventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs<List<T>>>>(ref _entriesAdded,
                            (EventHandler<EventArgs<List<T>>>)System.Delegate.Combine(xOriginal, value),
                            xOriginal);
                }
                while ((object)xEventHandler != (object)xOriginal);
            }
            remove
            {
                // Same compare-and-swap loop as add, but removes the handler; removing a handler
                // that was never added leaves the field unchanged.
                EventHandler<EventArgs<List<T>>> xEventHandler = _entriesAdded;
                EventHandler<EventArgs<List<T>>> xOriginal;
                do
                {
                    xOriginal = xEventHandler;
                    xEventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs<List<T>>>>(ref _entriesAdded,
                        (EventHandler<EventArgs<List<T>>>)System.Delegate.Remove(xOriginal, value),
                        xOriginal);
                }
                while ((object)xEventHandler != (object)xOriginal);
            }
        }

        /// <summary>
        /// Uses the same lock-free accessor pattern as EntriesAdded.
        /// </summary>
        public event EventHandler<EventArgs<int>> EntriesCountChanged
        {
            add
            {
                EventHandler<EventArgs<int>> xEventHandler = _entriesCountChanged;
                EventHandler<EventArgs<int>> xOriginal;
                do
                {
                    xOriginal = xEventHandler;
                    xEventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs<int>>>(ref _entriesCountChanged,
                            (EventHandler<EventArgs<int>>)System.Delegate.Combine(xOriginal, value),
                            xOriginal);
                }
                while ((object)xEventHandler != (object)xOriginal);
            }
            remove
            {
                EventHandler<EventArgs<int>> xEventHandler = _entriesCountChanged;
                EventHandler<EventArgs<int>> xOriginal;
                do
                {
                    xOriginal = xEventHandler;
                    xEventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs<int>>>(ref _entriesCountChanged,
                        (EventHandler<EventArgs<int>>)System.Delegate.Remove(xOriginal, value),
                        xOriginal);
                }
                while ((object)xEventHandler != (object)xOriginal);
            }
        }
        public event EventHandler EntriesRemoved
        {
            add
            {
                EventHandler xEventHandler = _entriesRemoved;
                EventHandler xOriginal;
                do
                {
                    xOriginal = xEventHandler;
                    xEventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _entriesRemoved,
                            (EventHandler)System.Delegate.Combine(xOriginal, value),
                            xOriginal);
                }
                while ((object)xEventHandler != (object)xOriginal);
            }
            remove
            {
                EventHandler xEventHandler = _entriesRemoved;
                EventHandler xOriginal;
                do
                {
                    xOriginal = xEventHandler;
                    xEventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _entriesRemoved,
                            (EventHandler)System.Delegate.Remove(xOriginal, value),
                            xOriginal);
                }
                while ((object)xEventHandler != (object)xOriginal);
            }
        }
        public event EventHandler<EventArgs<List<T>>> LoadingDetailsCompleted
        {
            add
            {
                EventHandler<EventArgs<List<T>>> xEventHandler = _loadingDetailsCompleted;
                EventHandler<EventArgs<List<T>>> xOriginal;
                do
                {
                    xOriginal = xEventHandler;
                    xEventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs<List<T>>>>(ref _loadingDetailsCompleted,
                            (EventHandler<EventArgs<List<T>>>)System.Delegate.Combine(xOriginal, value),
                            xOriginal);
                }
                while ((object)xEventHandler != (object)xOriginal);
            }
            remove
            {
                EventHandler<EventArgs<List<T>>> xEventHandler = _loadingDetailsCompleted;
                EventHandler<EventArgs<List<T>>> xOriginal;
                do
                {
                    xOriginal = xEventHandler;
                    xEventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs<List<T>>>>(ref _loadingDetailsCompleted,
                        (EventHandler<EventArgs<List<T>>>)System.Delegate.Remove(xOriginal, value),
                        xOriginal);
                }
                while ((object)xEventHandler != (object)xOriginal);
            }
        }
        /// <summary>
        /// Raises PropertyChanged only when a different list instance is assigned; in-place changes
        /// such as Insert, AddRange or RemoveRange go unseen here, so the helper methods raise the
        /// notification themselves.
        /// </summary>
        public List<T> Entries
        {
            get { return _entries; }
            set
            {
                if (_entries == value) return;

                _entries = value;

                // Inform all our data bindings that the property has changed
                OnPropertyChanged(() => Entries);
            }
        }
        /// <summary>
        /// Computed from the list on each read; its change notification comes from
        /// _OnEntryCountChanged.
        /// </summary>
        public int EntryCount { get { return Entries.Count; } }

        public bool FullyRead
        {
            get { return _fullyRead; }
            set
            {
                if (_fullyRead == value) return;

                _fullyRead = value;

                // Inform all our data bindings that the property has changed
                OnPropertyChanged(() => FullyRead);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// EventLog.Clear erases the records from the Windows log itself, not just from this list,
        /// and the local state is then reset to match.
        /// </summary>
        public void ClearLog()
        {
            _eventLog.Clear();
            ResetEventLogReader();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Returns at once if a read is already running or the log has been read to the end. The
        /// FullyRead branch must clear the busy flag itself, because ContinueReading runs only
        /// after a real read.
        /// </summary>
        public async Task ReadNextEventLogEntriesAsync(int pItemsToRead)
        {
            if (_readingEntries)
                return;  // Already reading

            _readingEntries = true;

            if (FullyRead)
            {
                _readingEntries = false;
                return;  // Nothing left to read
            }

            // Do this only once
            if (_eventLogReader == null)
            {
                // Newest entries first when first querying the event log
                _eventLogQuery.ReverseDirection = true;
                // The reader exists only after the first call or a reset. Setting reverse
                // direction just before creating it makes the first record read the newest one.
                _eventLogReader = new EventLogReader(_eventLogQuery);
            }

            // After this await the caller continues on a thread-pool thread, not the UI thread.
            await _ReadEntriesInBackgroundAsync(pItemsToRead).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Empties the list and raises EntriesAdded with a null list, so handlers must accept null.
        /// Disposing the reader makes the next read start again from the newest record. The watcher
        /// keeps running.
        /// </summary>
        public void ResetEventLogReader()
        {
            Entries.Clear();
            _OnEntriesAdded(null);
            _OnEntryCountChanged();

            if (_eventLogReader != null)
            {
                _eventLogReader.Dispose();
                _eventLogReader = null;
            }
            
            FullyRead = false;
        }
        
        /// <summary>
        /// Cleans the entries in the list down to the specified amount
        /// </summary>
        /// <param name="pTargetCount"></param>
        public void ClearToCount(int pTargetCount)
        {
            // For example, 250 entries with a target of 100 removes 150 entries starting at index
            // 100, which keeps the first 100 and so the newest ones.
            if (EntryCount <= pTargetCount)
                return;

            // Clear from the bottom
            int xCountToRemove = EntryCount - pTargetCount;
            Entries.RemoveRange(Entries.Count - xCountToRemove, xCountToRemove);

            _OnEntriesRemoved();
        }

        /// <summary>
        /// Starts the event watcher that listens for new events
        /// </summary>
        public void StartWatcher()
        {
            // In the WPF designer no watcher is started. A throwaway DependencyObject is used only
            // to ask for the design-mode flag.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return;

            // Calling this again while a watcher exists does nothing.
            if (_eventWatcher != null)
                return;

            // The watcher reads forward, so records arrive in the order they are written.
            _eventLogQuery.ReverseDirection = false;
            _eventWatcher = new EventLogWatcher(_eventLogQuery);
            _eventWatcher.EventRecordWritten += _eventWatcher_EventRecordWritten;
            _eventWatcher.Enabled = true;
        }
        private void _eventWatcher_EventRecordWritten(object pDummy, EventRecordWrittenEventArgs e)
        {
            // BeginInvoke is asynchronous, so the watcher's callback thread queues the entry for
            // the UI thread and does not wait for it to be added.
            _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
            {
                _AddTheEvent(e);
            });
        }

        /// <summary>
        /// Runs on the UI thread via the dispatcher. The trim compares the local list with the
        /// record count of the system log. For example, with a log of 1000 records, a list that
        /// grows to 1101 loses its last 100 entries and drops to 1001.
        /// </summary>
        private void _AddTheEvent(EventRecordWrittenEventArgs e)
        {
            try
            {
                ///--- Each new entry goes at the head of the list, making it easier to detect new ones

                int xOriginalCount = _eventLog.Entries.Count;
                EventRecord xRecord = e.EventRecord;

                T xEntry = new T() { Record = xRecord };
                Entries.Insert(0, xEntry);

                // If we have too many entries, scrape off the bottom 100 of them
                if (EntryCount > xOriginalCount + 100)
                    Entries.RemoveRange(Entries.Count - 100, 100);

                // Tell the UI thread why we are coming, and give it the event entry
                _OnEntriesAdded(new List<T>(){xEntry});
                _OnEntryCountChanged();
                // Raised with the whole list, not just the inserted entry.
                _OnLoadingDetailsCompleted();
            }
            catch (NullReferenceException)
            { }
            catch (ObjectDisposedException)
            { }
        }

        /// <summary>
        /// Passes the entire current Entries list, not the batch that triggered the call.
        /// </summary>
        private void _OnLoadingDetailsCompleted()
        {
            EventHandler<EventArgs<List<T>>> xEvent = _loadingDetailsCompleted;
            if (xEvent == null)
                return;
            xEvent(this, new EventArgs<List<T>>(Entries));
        }

        /// <summary>
        /// Raises the Entries property notification first so bindings refresh, then the event
        /// without arguments.
        /// </summary>
        private void _OnEntriesRemoved()
        {
            OnPropertyChanged(() => Entries);
            EventHandler xEvent = _entriesRemoved;
            if (xEvent == null)
                return;
            xEvent(this, System.EventArgs.Empty);
        }
        /// <summary>
        /// Stops the event watcher that listens for new events
        /// </summary>
        public void StopWatcher()
        {
            // Does nothing if no watcher is running. A later StartWatcher call creates a new
            // watcher.
            if (_eventWatcher == null)
                return;

            _eventWatcher.Enabled = false;
            _eventWatcher.Dispose();
            _eventWatcher = null;
        }

        #endregion

        #region Support Methods

        /// <summary>
        /// Clean up managed resources.
        /// </summary>
        protected virtual void Dispose(bool pDisposing)
        {
            // Every resource held here is managed, so nothing is released when called with false.
            // Null-conditional calls allow disposal whether or not reading or watching ever
            // started.
            if (!pDisposing)
                return;
            _eventLogReader?.Dispose();
            _eventWatcher?.Dispose();
            _eventLog?.Dispose();
        }

        #region _OnEntriesAdded

        /// <summary>
        /// A null pEntries, as sent by ResetEventLogReader, accompanies a cleared list rather than
        /// added entries.
        /// </summary>
        private void _OnEntriesAdded(List<T> pEntries)
        {
            ///--- Inform WPF UI element which events we are adding so it can scroll into view
            OnPropertyChanged(() => Entries);
            EventHandler<EventArgs<List<T>>> xEvent = _entriesAdded;
            if (xEvent == null)
                return;
            xEvent(this, new EventArgs<List<T>>(pEntries));
        }
        /// <summary>
        /// The count is read when the event is raised, so it reflects the list after the change.
        /// </summary>
        private void _OnEntryCountChanged()
        {
            this.OnPropertyChanged(() => this.EntryCount);

            ///--- Inform WPF UI element which events we are adding so it can scroll into view
            EventHandler<EventArgs<int>> xEvent = _entriesCountChanged;
            if (xEvent == null)
                return;
            xEvent(this, new EventArgs<int>(Entries.Count));
        }
        #endregion
        #region _ReadEntriesInBackgroundAsync
        private async Task _ReadEntriesInBackgroundAsync(int pItemsToRead)
        {
            // Set on the caller's thread and reset later through the UI dispatcher in
            // ContinueReading.
            Mouse.OverrideCursor = Cursors.Wait;

            // StartNew with an async lambda yields Task<Task>, which is unwrapped. ContinueWith runs
            // when the inner read task ends, faulted or not, so the busy flag is cleared either way.
            await Task.Factory.StartNew(() => ReadEventsAsync(pItemsToRead), TaskCreationOptions.LongRunning)
                .Unwrap()
                .ContinueWith<Task>(t => ContinueReading())
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Reads up to pMaxCount records, or all that remain when pMaxCount is 0 or less. With
        /// pMaxCount 50 the loop stops after the 50th record, leaving xRecord non-null, so
        /// FullyRead stays false. If exactly 50 remained, the next call reads null at once, loads
        /// an empty batch and then marks the log fully read.
        /// </summary>
        private async Task ReadEventsAsync(int pMaxCount)
        {
            try
            {
                int xCount = 0;
                List<T> xEntries = new List<T>();
                var xRecord = _eventLogReader.ReadEvent();
                while (xRecord != null)
                {
                    // The as cast gives a null Record for any record that is not an
                    // EventLogRecord.
                    T xEntry = new T() { Record = xRecord as EventLogRecord };
                    xEntries.Add(xEntry);

                    if (++xCount >= pMaxCount && pMaxCount > 0)
                        break;

                    xRecord = _eventLogReader.ReadEvent();
                }

                // The batch is shown before the end check, so even an empty final batch passes
                // through _LoadBatchAsync.
                await _LoadBatchAsync(xEntries).ConfigureAwait(false);

                // The reader has reached the end of the log
                if (xRecord == null)
                {
                    // Set from a background thread, so its PropertyChanged is raised off the UI
                    // thread. Disposing and clearing the reader makes later calls return early
                    // through FullyRead until a reset.
                    FullyRead = true;
                    _eventLogReader.Dispose();
                    _eventLogReader = null;
                }
            }
            catch (NullReferenceException)
            { }
            catch (ObjectDisposedException)
            { }
        }

        /// <summary>
        /// Runs after the read task ends, faulted or not. The flag is cleared on the background
        /// thread, and only the cursor reset is sent to the UI thread.
        /// </summary>
        private async Task ContinueReading()
        {
            _readingEntries = false;
            await _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
            {
                Mouse.OverrideCursor = null;
            });
        }
        #endregion
        #region _LoadBatchAsync
        /// <summary>
        /// Both the UI update and the detail loading run inside the CursorSwitch scope, which is
        /// disposed only after details finish.
        /// </summary>
        private async Task _LoadBatchAsync(List<T> pEntries)
        {
            using (CursorSwitch xCursor = new CursorSwitch())
            {
                // Show the new entries
                await _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
                {
                    try
                    {
                        // Appending keeps newer batches first, because the reader runs newest to
                        // oldest. The count event is raised before EntriesAdded.
                        this.Entries.AddRange(pEntries);
                        this._OnEntryCountChanged();
                        this._OnEntriesAdded(pEntries);
                    }
                    catch (NullReferenceException)
                    { }
                    catch (ObjectDisposedException)
                    { }
                });

                // Details load on a separate long-running task after the entries are already
                // visible, so the list shows entries before their details are complete.
                await Task.Factory.StartNew(() => LoadBatchDetailsAsync(pEntries), TaskCreationOptions.LongRunning)
                    .Unwrap().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// LoadAllDetails runs for every entry in the batch on this background thread. The
        /// completion event is then raised on the UI thread with the whole list, and only when a
        /// handler is subscribed.
        /// </summary>
        private async Task LoadBatchDetailsAsync(List<T> pEntries)
        {
            try
            {
                pEntries.ForEach(pEntry => pEntry.LoadAllDetails());

                // Show the loaded details
                if (_loadingDetailsCompleted != null)
                    await _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) delegate()
                    {
                        _loadingDetailsCompleted.Invoke(this, new EventArgs<List<T>>(this.Entries));
                    });
            }
            catch (NullReferenceException)
            { }
            catch (ObjectDisposedException)
            { }
        }
        #endregion

        #endregion
    }
}
