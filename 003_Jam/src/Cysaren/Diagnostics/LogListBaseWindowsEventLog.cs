/*
 * Keeps a sortable, bindable list of log objects that mirrors the shared Windows event log, newest
 * entry first, and fills it in two stages. PreInitialize clears the list, adds one empty T per
 * entry to show, and decodes the first fifty entries on the calling thread. BackgroundThreadInit
 * then starts a background thread that decodes the remaining rows and raises begin, step and
 * finish events. The entry count is read once per initialization and used to map each row to a log
 * index, so entries written later don't shift rows. Instance and the loader thread are static, so
 * they are shared per T.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Jam.Utils;

namespace Jam.Diagnostics
{
    /// <summary>
    /// Its Synchronized methods lock on the instance, so the foreground PreInitialize and the
    /// loader thread's InitializeEntry calls don't interleave.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LogListBaseWindowsEventLog<T> : ComponentModel.SortableBindingList<T>, IDisposable
        where T : class,
        ILogObjectAdapterWindowsEventLog, new()
    {
        #region vars
        /// <summary>
        /// Starts at -1, which EntriesToShowItem treats as every entry in the log.
        /// </summary>
        [NonSerialized]
        private EntriesToShowItem entriesToLoad = new EntriesToShowItem(-1);
        /// <summary>
        /// Static, so there is one loader per T; BackgroundThreadInit stops the old thread before
        /// it replaces this field.
        /// </summary>
        [NonSerialized]
        private static Thread m_InitThread;

        [NonSerialized]
        private static LogListBaseWindowsEventLog<T> m_Instance;

        /// <summary>
        /// Set once the first fifty rows load; ClearItems clears it so the next PreInitialize
        /// rebuilds the list.
        /// </summary>
        private bool m_PreInitialized;
        /// <summary>
        /// Log entry count captured by BackgroundThreadInit; InitializeEntry maps row i to log
        /// index count-1-i.
        /// </summary>
        private int m_WindowsEventLogEntryCountBuffer;

        private bool m_disposed;
        #endregion

        #region events
        /// <summary>
        /// Begin carries the row count, Step the index of the row just loaded, and Finished a true
        /// flag.
        /// </summary>
        public event EventHandler InitBgThreadBegin;
        public event EventHandler InitBgThreadFinished;
        public event EventHandler InitBgThreadStep;
        #endregion

        #region Constructor
        public LogListBaseWindowsEventLog()
        {
        }
        #endregion

        #region Destructor
        ~LogListBaseWindowsEventLog()
        {
            Dispose(false);
        }
        #endregion

        #region Поля, свойства

        #region свойства

        /// <summary>
        /// Created on first read; static fields belong to each closed generic type, so each T gets
        /// its own instance.
        /// </summary>
        public static LogListBaseWindowsEventLog<T> Instance
        {
            get
            {
                if (LogListBaseWindowsEventLog<T>.m_Instance == null)
                {
                    LogListBaseWindowsEventLog<T>.m_Instance = new LogListBaseWindowsEventLog<T>();
                }

                return LogListBaseWindowsEventLog<T>.m_Instance;
            }
        }

        public EntriesToShowItem EntriesToLoad
        {
            get { return entriesToLoad; }
            set { entriesToLoad = value; }
        }

        public EventLog EventLog
        {
            get { return LogObjectBaseWindowsEventLog<T>.WindowsEventLog; }
        }


        public System.Threading.ThreadState InitBgThreadState
        {
            get { return LogListBaseWindowsEventLog<T>.m_InitThread.ThreadState; }
        }

        #endregion

        #endregion

        #region ##### методы ######

        #region методы

        #region BackgroundThreadInit
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.
            CompilerServices.MethodImplOptions.Synchronized)]
        public void BackgroundThreadInit()
        {
            BackgroundThreadInit(0);
        }
        #endregion

        #region BackgroundThreadInit
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.
            MethodImplOptions.Synchronized)]
        public void BackgroundThreadInit(int pRetryCount)
        {
            // Without a log there is nothing to map, so the list is left as it is.
            if (LogObjectBaseWindowsEventLog<T>.WindowsEventLog == null) return;

            // Taken before PreInitialize so both stages use the same row-to-entry mapping even if
            // new entries arrive.
            m_WindowsEventLogEntryCountBuffer =
                LogObjectBaseWindowsEventLog<T>.WindowsEventLog.Entries.Count;

            // Each failure sleeps 200 ms and recurses, so pRetryCount 0 through 4 gives up to five
            // attempts before it returns without starting a thread; a failed PreInitialize leaves
            // its flag false, so each attempt rebuilds the list.
            if (!PreInitialize())
            {
                Thread.Sleep(200);

                if (pRetryCount > 3)
                    return;

                BackgroundThreadInit(pRetryCount + 1);
                return;
            }

            // The old thread's loop exits once m_InitThread no longer refers to it.
            StopInitBgThread();
            m_InitThread = new Thread(BackgroundThread);
            m_InitThread.IsBackground = true;
            m_InitThread.Start();
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region InitializeEntry
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.
            MethodImplOptions.Synchronized)]
        public bool InitializeEntry(int pEntryID)
        {
            if (pEntryID >= Count) return false;
            if (pEntryID < 0) return false;

            // SuccessAudit marks a row as not yet loaded or failed, so such rows are read again
            // while loaded rows are skipped.
            if (base[pEntryID].EventLogEntry != null &&
                base[pEntryID].LogType != EventLogEntryType.SuccessAudit)
                return false;

            // Rows run newest first: with 100 entries buffered, row 0 reads log entry 99 and row 5
            // reads entry 94.
            int freeLogEntryID = m_WindowsEventLogEntryCountBuffer - 1 - pEntryID;
            try
            {
                // The Synchronized attribute already holds this instance's monitor, so this lock
                // re-enters it.
                lock (this)
                {
                    var eventLogEntry = LogObjectBaseWindowsEventLog<T>.
                        WindowsEventLog.Entries[freeLogEntryID];

                    var windowsEventLogLogObject =
                        LogObjectBaseWindowsEventLog<T>.DeserializeData(eventLogEntry);

                    // The entry is attached to the placeholder first; if DeserializeData returns
                    // an object, that object replaces the row, otherwise the placeholder keeps the
                    // raw entry.
                    base[pEntryID].EventLogEntry = eventLogEntry;
                    if (windowsEventLogLogObject != null)
                        base[pEntryID] = windowsEventLogLogObject;
                }
                return true;
            }
            catch (Exception ex)
            {
                // These types mean the log could not be read at that index yet; the row shows the
                // loading text and stays marked for retry.
                if (ex is IndexOutOfRangeException ||
                    ex is ArgumentOutOfRangeException ||
                    ex is InvalidOperationException ||
                    ex is ArgumentException)
                {
                    //Для отображения загрузки, если идет долгое чтение лога
                    base[pEntryID].EventLogEntry = null;
                    base[pEntryID].LogMessage =  Properties.Resources.LoadingEntry;
                    base[pEntryID].LogType = EventLogEntryType.SuccessAudit;
                    return false;
                }

                // Any other exception is written into the row with the log index and exception
                // text, also marked for retry.
                base[pEntryID].EventLogEntry = null;
                base[pEntryID].LogMessage =  string.Format("Запись {0}.{1}{2}",
                    freeLogEntryID, Environment.NewLine, ex);
                base[pEntryID].LogType = EventLogEntryType.SuccessAudit;
            }
            return false;
        }
        #endregion

        #region NotifyChanges
        /// <summary>
        /// A Reset makes bound controls redraw the whole list, for example after the loader thread
        /// has filled rows.
        /// </summary>
        public void NotifyChanges()
        {
            OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.
                ListChangedType.Reset, 0));
        }
        #endregion

        #region PreInitialize
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.
            MethodImplOptions.Synchronized)]
        public bool PreInitialize()
        {
            if (m_PreInitialized)
                return true;

            // The base method is called so the override's thread stop and flag reset are skipped
            // here.
            base.ClearItems();
            // Runs synchronously and only adds empty T rows, one per entry to show.
            InitBackgroundThread();

            // Loads at most the first fifty rows; one failure returns false so
            // BackgroundThreadInit can retry.
            for (int i = 0; i < Math.Min(50, entriesToLoad.Number); i++)
            {
                if (!InitializeEntry(i))
                    return false;
            }

            OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.
                ListChangedType.Reset, -1));
            m_PreInitialized = true;

            return true;
        }
        #endregion

        #region Refresh
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.
            MethodImplOptions.Synchronized)]
        public void Refresh()
        {
            // ClearItems stops the loader and resets the pre-initialized flag, so
            // BackgroundThreadInit does a full rebuild.
            ClearItems();
            BackgroundThreadInit();
        }
        #endregion

        #region ClearItems
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.
            MethodImplOptions.Synchronized)]
        protected override void ClearItems()
        {
            // The loader is stopped first so it doesn't write into rows being removed.
            StopInitBgThread();
            base.ClearItems();
            m_PreInitialized = false;
        }
        #endregion


        /// <summary>
        /// Only records disposal; nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed) return;

            m_disposed = true;
        }
        #endregion

        #region Приватные

        #region BackgroundThread
        private void BackgroundThread()
        {
            // Raised before the ownership check below, so a replaced thread can still raise it.
            OnInitBgThreadBegin(new IntEventArgs(Count));
            var startInitTime = DateTime.Now;
            var endInitTime = DateTime.Now;
            TimeSpan spanTime;

            var currentThread = Thread.CurrentThread;
            if (m_InitThread != currentThread)
                return;

            for (var i = 50; i < Count; i++)
            {
                // Checked before every row, so StopInitBgThread or a newer BackgroundThreadInit
                // ends this loop.
                if (m_InitThread != currentThread ||
                    (currentThread.ThreadState & System.Threading.ThreadState.AbortRequested) == System.Threading.ThreadState.AbortRequested ||
                    (currentThread.ThreadState & System.Threading.ThreadState.StopRequested) == System.Threading.ThreadState.StopRequested)
                    return;

                // The result is ignored; a row that fails keeps its SuccessAudit marker.
                InitializeEntry(i);

                startInitTime = DateTime.Now;
                spanTime = startInitTime - endInitTime;

                // Step fires at most once per 800 ms; endInitTime holds the last report time,
                // starting at thread start, so the first Step comes after at least 800 ms.
                if (spanTime.TotalMilliseconds >= 800)
                {
                    endInitTime = startInitTime;
                    OnInitBgThreadStep(new IntEventArgs(i));
                }
            }

            // Reached only when every row has been visited, not on an early return.
            OnInitBgThreadFinished(new BoolEventArgs(true));
        }
        #endregion

        #region InitBackgroundThread
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.
            MethodImplOptions.Synchronized)]
        private void InitBackgroundThread()
        {
            InitBackgroundThread(new Range(0, entriesToLoad.Number));
        }
        #endregion

        #region InitBackgroundThread
        private void InitBackgroundThread(object context)
        {
            var range = (Range)context;
            // The end is clamped to the current Number, which follows the log's live count.
            var number = Math.Min(range.End, entriesToLoad.Number);

            for (int j = range.Start; j < number; j++)
            {
                var windowsEventLogLogObject = new T();
                Add(windowsEventLogLogObject);
            }

            OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.
                ListChangedType.Reset, -1));
        }
        #endregion

        #region события
        private void OnInitBgThreadBegin(EventArgs pArgs)
        {
            // Copied to a local so an unsubscribe between the check and the call can't leave it
            // null.
            var initBgThreadBegin = InitBgThreadBegin;
            if (initBgThreadBegin == null) return;
            initBgThreadBegin.Invoke(this, pArgs);
        }

        private void OnInitBgThreadFinished(EventArgs pArgs)
        {
            var initBgThreadFinished = InitBgThreadFinished;
            if (initBgThreadFinished == null) return;
            initBgThreadFinished.Invoke(this, pArgs);
        }

        private void OnInitBgThreadStep(EventArgs pArgs)
        {
            var initBgThreadStep = InitBgThreadStep;
            if (initBgThreadStep == null) return;
            initBgThreadStep.Invoke(this, pArgs);
        }
        #endregion

        #region StopInitBgThread
        private void StopInitBgThread()
        {
            var initThread = m_InitThread;
            if (initThread == null)
                return;

            var dt = DateTime.Now;
            // Each pass calls Abort and sleeps 200 ms, then compares with a 30 ms deadline from
            // the start; one sleep already passes that deadline, so the field is cleared after the
            // first abort and wait.
            while (m_InitThread != null && m_InitThread.IsAlive)
            {
                m_InitThread.Abort();
                Thread.Sleep(200);

                if (dt.AddMilliseconds(30) >= DateTime.Now) continue;

                m_InitThread = null;
                return;
            }
        }
        #endregion

        #endregion

        #region ##### классы ######
        /// <summary>
        /// Chooses how many of the newest entries to show, or -1 for all of them.
        /// </summary>
        public class EntriesToShowItem
        {
            readonly int m_Number;
            readonly bool m_Infinity;

            public EntriesToShowItem(int pNumber)
            {
                m_Number = pNumber;
                m_Infinity = (pNumber == -1);
            }

            public int Number
            {
                get
                {
                    // Read from the log on each call: with 30 entries, new
                    // EntriesToShowItem(50).Number is 30.
                    return m_Infinity
                        ? LogObjectBaseWindowsEventLog<T>.WindowsEventLog.Entries.Count
                        : Math.Min(m_Number, LogObjectBaseWindowsEventLog<T>.WindowsEventLog.Entries.Count);
                }
            }

            public override string ToString()
            {
                // Display text built from resource strings, with the count filled in when it is
                // not unlimited.
                return m_Infinity
                    ? Properties.Resources.AllEntries
                    : string.Format(Properties.Resources.LastXEntries, m_Number);
            }
        }
        #endregion

        #endregion
    }
}
