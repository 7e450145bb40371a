using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Jam.ProcessControlling.Processes;
using Jam.Properties;


namespace Jam.ProcessControlling.Controllers
{
    /// <summary>
    /// Basisklasse für die Steuerung eines einzelnen Prozesses
    /// </summary>
    public abstract class SingleProcessControllerBase<T>:IProcessController, IDisposable where T:class, IControlledProcess
    {
        /// <summary>
        /// Gibt die Konfiguration für den Prozess-Controller zurück
        /// </summary>
        private readonly SingleProcessControllerConfig mConfiguration;

        /// <summary>
        /// 'true', wenn die Objektinstanz bereits verworfen wurde, ansonsten 'false'
        /// </summary>
        private bool              mIsDisposed;

        /// <summary>
        /// Gibt die Backing-Variable zur Eigenschaft <see cref="ControlledProcess"/> zurück, welche den gesteuerten Prozess repräsentiert
        /// </summary>
        private T mControlledProcess;

        /// <summary>
        /// Gibt die Backing-Variable des Event-Handlers <see cref="ProcessExitedUnexpectedly"/> zurück, welches eintritt, wenn der gesteuerte Prozess unerwartet beendet wurde
        /// </summary>
        private EventHandler<StringEventArgs> mProcessExitedUnexpectedlyEvent;

        /// <summary>
        /// Gibt die Backing-Variable der Eigenschaft <see cref="State"/> zurück, welche den aktuellen Zustand des Prozess-Controllers repräsentiert
        /// </summary>
        private ProcessControllerState mState;


        /// <summary>
        /// Gibt den gesteuerten Prozess zurück
        /// </summary>
        protected T ControlledProcess
        {
            get { return mControlledProcess; }
            private set { mControlledProcess = value; }
        }

        /// <summary>
        /// Gibt den anzeigbaren Namen des gesteuerten Prozesses zurück
        /// </summary>
        public string DisplayName => mConfiguration.ControllerDisplayName;

        /// <summary>
        /// Wird ausgelöst, wenn der gesteuerte Prozess unerwartet beendet wird
        /// </summary>
        public event EventHandler<StringEventArgs> ProcessExitedUnexpectedly
        {
            add
            {
                if (value == null)
                {
                    return;
                }

                // Lock-free add: the combined delegate is stored only if the field still holds the
                // snapshot taken in vTemp. If another thread changed it in between,
                // CompareExchange returns the newer value and the loop retries on it, so no
                // concurrent subscription is lost.
                EventHandler<StringEventArgs> vEventHandler, vTemp;
                vEventHandler = mProcessExitedUnexpectedlyEvent;
                do
                {
                    vTemp = vEventHandler;
                    vEventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<StringEventArgs>>(ref mProcessExitedUnexpectedlyEvent,
                                                                                                                 (EventHandler<StringEventArgs>)Delegate.Combine(vTemp, value),
                                                                                                                 vTemp);
                } while (vEventHandler != vTemp);
            }
            remove
            {
                if (value == null)
                {
                    return;
                }

                // Same compare-and-swap loop as in add. Delegate.Remove on a handler that was
                // never added returns the list unchanged, and removing the last handler leaves the
                // field null.
                EventHandler<StringEventArgs> vEventHandler, vTemp;
                vEventHandler = mProcessExitedUnexpectedlyEvent;
                do
                {
                    vTemp = vEventHandler;
                    vEventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<StringEventArgs>>(ref mProcessExitedUnexpectedlyEvent,
                                                                                                                 (EventHandler<StringEventArgs>)Delegate.Remove(vTemp, value),
                                                                                                                 vTemp);
                } while (vEventHandler != vTemp);
            }
        }

        /// <summary>
        /// Gibt den Status des Prozess-Controllers zurück
        /// </summary>
        public ProcessControllerState State
        {
            get { return mState; }
            private set { mState = value; }
        }


        /// <summary>
        /// Initialisiert eine neue Instanz der SingleProcessControllerBase-Klasse
        /// </summary>
        /// <param name="pConfiguration">Konfiguration bzw. Einstellungen für den Prozess-Controller</param>
        protected SingleProcessControllerBase(SingleProcessControllerConfig pConfiguration)
        {
            mConfiguration = pConfiguration;
        }


        #region Methoden

        /// <summary>
        /// Startet den kontrollierten Prozess und kehrt unmittelbar danach zurück
        /// </summary>
        /// <returns>
        /// Wahr wenn der Prozess erfolgreich gestartet wurde, ansonsten falsch
        /// </returns>
        public virtual bool Start()
        {
            // Throws instead of returning false, so a second Start is a caller error, not an
            // ordinary failure.
            if (State == ProcessControllerState.StartRequested)
            {
                // Controller hat bereits gestartet -> "Fehler"
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture,
                                                                  Resources.IDS_PROCESSCONTROLLER_START_FAILED_INVALID_STATE,
                                                                  State));
            }

            // The state is set before initialization, so a second Start during or after this call
            // is rejected even when InitializeBeforeStart returns false. Only the StartRequested
            // state is blocked; after Stop or Kill, Start may be called again.
            State = ProcessControllerState.StartRequested;

            if (!InitializeBeforeStart())
            {
                return false;
            }

            // Start returns right after launching, with the result of the process start;
            // readiness is checked only by StartAndWaitForReady through WaitForReady.
            return ControlledProcess.Start();
        }

        /// <summary>
        /// Startet den kontrollierten Prozess und wartet, bis der Prozess im Zustand <see cref="ProcessControllerState.Ready"/> wechselt
        /// </summary>
        /// <param name="pTimeout">Maximale Wartezeit bis der kontrollierte Prozess gestartet wurde - wird dieser Zeitintervall überschritten, dann wird eine <see cref="TimeoutException"/> ausgelöst</param>
        /// <param name="pCancellationToken">Objekt zur möglichen vorzeitigen Abbrechung des Wartevorgangs</param>
        /// <returns>
        /// Wahr wenn der Prozess erfolgreich gestartet wurde, ansonsten falsch
        /// </returns>
        /// <exception cref="TimeoutException">
        /// Der Prozess konnte nicht rechtzeitig gestartet werden
        /// </exception>
        public bool StartAndWaitForReady(TimeSpan pTimeout = default(TimeSpan), CancellationToken pCancellationToken = default(CancellationToken))
        {
            if (!Start())
            {
                return false;
            }

            // A zero or default timeout means "use the configured WaitTimeout". There is no way to
            // request a zero-length wait.
            WaitForReady(pTimeout != TimeSpan.Zero ? pTimeout : mConfiguration.WaitTimeout, pCancellationToken);

            return true;
        }

        /// <summary>
        /// Initialisiert den Prozess-Controller vor dem eigentlichen Start
        /// </summary>
        /// <returns>
        /// Wahr wenn die Initialisierung erfolgreich war, ansonsten falsch
        /// </returns>
        protected virtual bool InitializeBeforeStart()
        {
            // A process object left over from an earlier start is disposed before it is replaced,
            // so repeated starts do not pile up undisposed instances.
            var vDisposable = ControlledProcess as IDisposable;
            vDisposable?.Dispose();

            ControlledProcess              =  CreateControlledProcess();
            // The handler is attached only to the new instance. The old one was disposed above and
            // never detached, so whether it can still raise exits depends on its Dispose.
            ControlledProcess.ProcessExited += OnControlledProcessExited;

            return true;
        }

        /// <summary>
        /// Erstellt den gesteuerten Prozess
        /// </summary>
        /// <returns>
        /// Instanz mit dem gesteuerten Prozess - nicht null
        /// </returns>
        protected abstract T CreateControlledProcess();

        /// <summary>
        /// Sendet ein Signal um den Prozess normal herunterzufahren
        /// </summary>
        /// <returns>
        /// Wahr wenn der Prozess erfolgreich angehalten wurde, ansonsten falsch
        /// </returns>
        public bool Stop()
        {
            State = ProcessControllerState.StopRequested;

            if (ControlledProcess == null)
            {
                // Controller-Prozess wurde noch nicht vorher gestartet, also wird hier auch nichts unternommen
                return true;
            }

            // A process that has already ended counts as stopped successfully, so repeated Stop
            // calls return true.
            if (!ControlledProcess.CheckIsRunning())
            {
                // Kein Pakage-Prozess gefunden -> er läuft somit auch nicht mehr
                // -> hier ist wir fertig -> Funktion kann ohne weiteren Aktionen verlassen werden
                return true;
            }

            // Pakage-Prozess herunterfahren
            return ControlledProcess.Stop();
        }

        /// <summary>
        /// Sendet ein Signal um den Prozess normal herunterzufahren und wartet bis der Prozess vollständig beendet ist
        /// </summary>
        /// <param name="pTimeout">Maximale Wartezeit bis der kontrollierte Prozess gestoppt wurde - wird dieser Zeitintervall überschritten, dann wird eine <see cref="TimeoutException"/> ausgelöst</param>
        /// <param name="pCancellationToken">Objekt zur möglichen vorzeitigen Abbrechung des Wartevorgangs</param>
        /// <returns>
        /// Wahr wenn der Prozess erfolgreich angehalten wurde, ansonsten falsch
        /// </returns>
        /// <exception cref="TimeoutException">
        /// Der Prozess konnte nicht rechtzeitig beendet werden
        /// </exception>
        public bool StopAndWaitForExit(TimeSpan pTimeout = default(TimeSpan), CancellationToken pCancellationToken = default(CancellationToken))
        {
            // Returns before Stop runs, so the state is not set to StopRequested when nothing was
            // ever started. Kill and Stop themselves do set the state in that case.
            if (ControlledProcess == null)
            {
                // Controller-Prozess wurde noch nicht vorher gestartet, also wird hier auch nichts unternommen
                return true;
            }

            if (!Stop())
            {
                return false;
            }

            // Same zero-means-configured rule as in StartAndWaitForReady.
            WaitForExit(pTimeout != TimeSpan.Zero ? pTimeout : mConfiguration.WaitTimeout, pCancellationToken);

            return true;
        }

        /// <summary>
        /// Beendet den Prozess-Baum unmittelbar
        /// </summary>
        /// <returns>
        /// Wahr wenn der Prozess erfolgreich beendet wurde, ansonsten falsch
        /// </returns>
        public bool Kill()
        {
            State = ProcessControllerState.StopRequested;

            if (ControlledProcess == null)
            {
                // Controller-Prozess wurde noch nicht vorher gestartet, also wird hier auch nichts unternommen
                return true;
            }

            // A process that has already ended counts as killed successfully.
            if (!ControlledProcess.CheckIsRunning())
            {
                // Kein Pakage-Prozess gefunden -> er läuft somit auch nicht mehr
                // -> hier ist wir fertig -> Funktion kann ohne weiteren Aktionen verlassen werden
                return true;
            }

            // Pakage-Prozess sofort beenden
            return ControlledProcess.Kill();
        }

        /// <summary>
        /// Beendet den Prozess-Baum unmittelbar und wartet bis der Prozess beendet wird
        /// </summary>
        /// <param name="pTimeout"> Maximale Wartezeit bis der kontrollierte Prozess gestoppt wurde - wird dieser Zeitintervall überschritten, dann wird eine <see cref="TimeoutException"/> ausgelöst</param>
        /// <param name="pCancellationToken">Objekt zur möglichen vorzeitigen Abbrechung des Wartevorgangs</param>
        /// <returns>
        /// Wahr wenn der Prozess erfolgreich angehalten wurde, ansonsten falsch
        /// </returns>
        /// <exception cref="TimeoutException">
        /// Der Prozess konnte nicht rechtzeitig beendet werden
        /// </exception>
        public bool KillAndWaitForExit(TimeSpan pTimeout = default(TimeSpan), CancellationToken pCancellationToken = default(CancellationToken))
        {
            if (!Kill())
            {
                return false;
            }

            WaitForExit(pTimeout != TimeSpan.Zero ? pTimeout : mConfiguration.WaitTimeout, pCancellationToken);

            return true;
        }

        /// <summary>
        /// Wartet, bis der kontrollierte Prozess beendet wird
        /// </summary>
        /// <param name="pTimeout">Maximale Wartezeit bis der kontrollierte Prozess gestoppt oder beendet wurde - wird dieser Zeitintervall überschritten, dann wird eine <see cref="TimeoutException"/> ausgelöst</param>
        /// <param name="pCancellationToken">Objekt zur möglichen vorzeitigen Abbrechung des Wartevorgangs</param>
        /// <exception cref="TimeoutException">
        /// Der Prozess konnte nicht rechtzeitig beendet werden
        /// </exception>
        protected virtual void WaitForExit(TimeSpan pTimeout, CancellationToken pCancellationToken = default(CancellationToken))
        {
            // The deadline uses local wall-clock time, so a clock change or daylight-saving shift
            // during the wait lengthens or shortens it. For example, a 30-second timeout started
            // at 12:00:00 expires at the first poll at or after 12:00:30.
            DateTime vNow = DateTime.Now;
            DateTime vTimeoutReached = vNow.Add(pTimeout);

            while (true)
            {
                // Cancellation ends the wait quietly with no exception, so callers cannot tell a
                // cancelled wait from a completed one through this method.
                if (pCancellationToken.IsCancellationRequested)
                {
                    // -> abgebrochen
                    return;
                }

                // The exit check comes before the deadline check, so a process that ends during
                // the final sleep is still treated as success rather than a timeout.
                if (CheckIsStopped())
                {
                    // Anwendung ist beendet -> Funktion kann verlassen werden
                    return;
                }

                if (DateTime.Now >= vTimeoutReached)
                {
                    // Timeout überschritten -> das ist jetzt ein Fehler, weil Anwendung korrekt beendet werden sollte, aber das nicht in der Zeit passiert ist
                    throw new TimeoutException(string.Format(CultureInfo.CurrentCulture,
                                                             Resources.IDS_OPENERP_PRODUCT_CONTROLLER_WAITING_UNTIL_EXIT_TIMEOUT,
                                                             pTimeout.ToString(@"c", CultureInfo.CurrentCulture)));
                }

                // The poll interval is 100 ms, so an exit is noticed up to about 100 ms late and
                // the timeout can be exceeded by about the same amount.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Wartet, dass der gesteuerte Prozess im Zustand <see cref="ProcessControllerState.Ready"/> wechselt
        /// </summary>
        /// <param name="pTimeout">Maximale Wartezeit bis der kontrollierte Prozess bereit ist - wird dieser Zeitintervall überschritten, dann wird eine <see cref="TimeoutException"/> ausgelöst</param>
        /// <param name="pCancellationToken">Objekt zur möglichen vorzeitigen Abbrechung des Wartevorgangs</param>
        /// <exception cref="TimeoutException">
        /// Der Prozess konnte nicht rechtzeitig gestartet werden
        /// </exception>
        protected virtual void WaitForReady(TimeSpan pTimeout, CancellationToken pCancellationToken = default(CancellationToken))
        {
            DateTime vNow = DateTime.Now;
            DateTime vTimeoutReached = vNow.Add(pTimeout);

            while (true)
            {
                // As in WaitForExit, cancellation returns without an exception.
                // StartAndWaitForReady then still returns true.
                if (pCancellationToken.IsCancellationRequested)
                {
                    // -> abgebrochen
                    return;
                }

                // Checked before the deadline, so a process that becomes ready during the last
                // sleep counts as success.
                if (CheckIsReady())
                {
                    // Anwendung bereit -> Funktion kann verlassen werden
                    return;
                }

                if (DateTime.Now >= vTimeoutReached)
                {
                    // Timeout überschritten -> das ist jetzt ein Fehler, weil Anwendung bereit sein sollte, aber das nicht in der Zeit passiert ist
                    throw new TimeoutException(string.Format(CultureInfo.CurrentCulture,
                                                             Resources.IDS_PROCESSCONTROLLER_WAITING_UNTIL_READY_TIMEOUT,
                                                             pTimeout.ToString(@"c", CultureInfo.CurrentCulture)));
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Erstellt <see cref="ProcessStartInfo"/> zum Start des kontrollierten Prozesses
        /// </summary>
        /// <param name="pMainArguments">Optionale Argumente, welche VOR den Argumenten stehen, welche in der Konfiguration angegeben wurden</param>
        /// <returns>Instanz von <see cref="ProcessStartInfo"/> zum Start des Prozesses</returns>
        protected virtual ProcessStartInfo CreateProcessStartInfo(string pMainArguments = null)
        {
            // Caller arguments come first, separated from the configured ones by a single space.
            // For example, "-a" with the configured "-b" gives "-a -b". Null or empty caller
            // arguments leave only the configured ones.
            string vArguments = string.IsNullOrEmpty(pMainArguments)
                                    ? mConfiguration.ProcessArguments
                                    : pMainArguments + " " + mConfiguration.ProcessArguments;

            // Redirecting standard output and error requires UseShellExecute = false. Whoever
            // starts the process must read both streams, or the child can block once a pipe buffer
            // fills.
            return new ProcessStartInfo()
                   {
                       FileName               = Path.Combine(mConfiguration.ProcessDirectory, mConfiguration.ProcessFileName),
                       WorkingDirectory       = mConfiguration.ProcessDirectory,
                       Arguments              = vArguments,
                       RedirectStandardOutput = true,
                       RedirectStandardError  = true,
                       UseShellExecute        = false,
                       CreateNoWindow         = true,
                       WindowStyle            = ProcessWindowStyle.Hidden
                   };
        }

        /// <summary>
        /// Prüft, ob sich der Prozess-Controller im Zustand "Bereit" befindet
        /// </summary>
        /// <returns>
        /// Wahr wenn der Prozess-Controller bereit ist, ansonsten falsch
        /// </returns>
        protected virtual bool CheckIsReady()
        {
            // In the base class, "ready" only means the process is running. Derived classes
            // override this to wait for a stronger condition.
            return ControlledProcess != null &&
                   ControlledProcess.CheckIsRunning();
        }

        /// <summary>
        /// Prüft, ob sich der Prozess-Controller im Zustand "Gestoppt" befindet
        /// </summary>
        /// <returns>
        /// Wahr wenn der Prozess gestoppt ist, ansonsten falsch
        /// </returns>
        protected virtual bool CheckIsStopped()
        {
            if (ControlledProcess == null)
            {
                return true;
            }

            // The exit signal is checked first, so a process that has reported its exit counts as
            // stopped even if CheckIsRunning has not caught up yet.
            if (ControlledProcess.IsProcessExitSignalReceived)
            {
                // auf Basis des Ereignisses prüfen, ob der Prozess beendet wird
                return true;
            }

            // Ermittel den Status auf Basis des Prozesses
            return !ControlledProcess.CheckIsRunning();
        }

        /// <summary>
        /// Tritt ein, wenn der kontrollierte Prozess beendet wurde
        /// </summary>
        /// <param name="pSender">Absender des Ereignisses</param>
        /// <param name="pEventArgs">Ereignisdaten</param>
        protected virtual void OnControlledProcessExited(object pSender, EventArgs pEventArgs)
        {
            // Stop and Kill set StopRequested before they touch the process, so an exit that
            // follows either call is never reported as unexpected. Any other state, including
            // StartRequested, raises the event.
            if (State == ProcessControllerState.StopRequested)
            {
                // Prozess wurde angehalten, weil das Anhalten angefordert wude, somit nicht unerwartet geendet
                return;
            }

            OnProcessExitedUnexpectedly(string.Format(CultureInfo.CurrentCulture,
                                                      Resources.IDS_OPENERP_PRODUCT_UNEXPECTED_EXIT,
                                                      DisplayName));
        }

        /// <summary>
        /// Löst das Ereignis <see cref="ProcessExitedUnexpectedly"/> aus
        /// </summary>
        /// <param name="pErrorMessage">Fehlermeldung, welches die Ursache des Fehlschlags beschreibt</param>
        protected void OnProcessExitedUnexpectedly(string pErrorMessage)
        {
            // The field is read once into a local so that a concurrent remove between the null
            // check and the call cannot turn the invoke into a NullReferenceException.
            EventHandler<StringEventArgs> vEventHandler = mProcessExitedUnexpectedlyEvent;
            if (vEventHandler == null)
            {
                // Kein Event zum Verarbeiten vorhanden
                return;
            }

            // Handlers run on whatever thread raised ProcessExited, and an exception from a
            // handler propagates to that caller.
            vEventHandler.Invoke(this, new StringEventArgs(pErrorMessage));
        }

        /// <summary>
        /// Verwirft die Objektinstanz
        /// </summary>
        /// <param name="pIsDisposing">'true', wenn die Objektinstanz verworfen (disposed) wird, ansonsten 'false'</param>
        protected virtual void Dispose(bool pIsDisposing)
        {
            // Dispose may be called more than once; only the first call disposes the controlled
            // process.
            if (mIsDisposed)
            {
                // bereits verworfen
                return;
            }

            // The managed process object is touched only on an explicit Dispose, not from a
            // finalizer path.
            if (pIsDisposing)
            {
                var vDisposable = ControlledProcess as IDisposable;
                vDisposable?.Dispose();
            }

            mIsDisposed = true;
        }

        /// <summary>
        /// Verwirft die Objektinstanz
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Tells the garbage collector that a finalizer of a derived class does not need to
            // run, since cleanup has already happened.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
