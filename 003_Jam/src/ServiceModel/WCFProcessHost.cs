using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Authentication;
using System.ServiceModel;
using System.Timers;
using Jam.Diagnostics;
using Jam.IO;
using System.Net.Security;
using System.Threading;
using static Jam.BrineFen;
using Jam.Logging;

namespace Jam.ServiceModel
{
    /// <summary>
    /// Runs a helper executable from this assembly's folder, stops it through its control service,
    /// and can flag it for a restart after a fixed interval.
    /// </summary>
    public class WCFProcessHost : IWCFProcessHost, IDisposable
    {
        private readonly ApplicationControl _ApplicationControl = new ApplicationControl();

        private readonly WCFServiceHost.WcfBindingType _BindingType;
        private readonly string _ExeLocationFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        private readonly string _HostProcessName;
        private Process _HostProcessInstance;
        private EventHandler _OnHostProcessExited;
        private WCFServiceHost _HostProcessInterface;

        private bool _HostProcessRestartFlagRaised;
        private System.Timers.Timer _RestartTimerInstance;

        private string _ProductName;

        /// <summary>
        ///     Initialisiert eine neue Instanz vond er <see cref="WCFProcessHost" />-Klasse
        /// </summary>
        /// <param name="pHostProcessName">Der Dateiname der Hostanwendung ohne Erweiterung</param>
        /// <param name="pWcfBindingType">Der zu verwendende WCF BindungsTyp</param>
        /// <exception cref="ArgumentException">Name des Host Prozesses darf nicht Null sein</exception>
        public WCFProcessHost(string pHostProcessName) : this(pHostProcessName, WCFServiceHost.WcfBindingType.HTTP) { }

        public WCFProcessHost(string pHostProcessName, WCFServiceHost.WcfBindingType pWcfBindingType)
        {
            if (string.IsNullOrEmpty(pHostProcessName))
                throw new ArgumentException("Host process name must not be null", nameof(pHostProcessName));

            _HostProcessName = pHostProcessName;
            _BindingType = pWcfBindingType;
        }

        /// <summary>
        ///     Gibt die <see cref="ApplicationControl" />-Instanz im aktuellen Prozess zurück
        /// </summary>
        public IApplicationControl ApplicationControl => _ApplicationControl;

        /// <summary>
        /// Handlers are kept and attached to every process StartHostProcess starts, so they also
        /// see the exit of a restarted process.
        /// </summary>
        public event EventHandler OnHostProcessExited
        {
            add
            {
                _OnHostProcessExited += value;
                if (_HostProcessInstance != null)
                    _HostProcessInstance.Exited += value;
            }
            remove
            {
                _OnHostProcessExited -= value;
                if (_HostProcessInstance != null)
                    _HostProcessInstance.Exited -= value;
            }
        }

        /// <summary>
        ///     Ruft einen Wert ab, welcher angibt, ob der Prozess automatisch nach einer definierten Zeit neugestartet werden soll
        /// </summary>
        public virtual bool AutoRestart { get; set; }

        /// <summary>
        ///     Gibt ein Intervall in Millisekunden an, bevor der zu überwachende Dienst automatisch neu gestartet wird.
        ///     Ist immer nur wirksam, sollte <see cref="AutoRestart" /> auf true (Standard = false) stehen.
        /// </summary>
        public virtual int AutoRestartIntervall { get; } = 60000 * 60; // 1 Stunde

        /// <summary>
        ///     Gibt die erstellte Instanz der Hostanwendung zurück
        /// </summary>
        public WCFServiceHost HostInstance
        {
            // Lazily builds the service host once. The product name falls back from ProductName to
            // CoreObject.Product to the process name, so it is never empty, which GetWFCObject
            // requires.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            get
            {
                if (_HostProcessInterface == null)
                {
                    _HostProcessInterface = new WCFServiceHost(_BindingType);

                    _HostProcessInterface.ProductName = ProductName;

                    if (string.IsNullOrEmpty(_HostProcessInterface.ProductName))
                        _HostProcessInterface.ProductName = CoreObject.Product;

                    if (string.IsNullOrEmpty(_HostProcessInterface.ProductName))
                        _HostProcessInterface.ProductName = HostProcessName;

                    _ApplicationControl.ServiceHost = _HostProcessInterface;

                    _HostProcessInterface.AddService<IApplicationControl>(typeof(ApplicationControl));
                }

                return _HostProcessInterface;
            }
        }

        /// <summary>
        ///     Name der ausführbaren Datei des zu überwachenden Prozesses
        /// </summary>
        public virtual string HostProcessName => _HostProcessName;

        /// <summary>
        ///     Gibt an, ob der externe Prozess ausgeführt wird.
        /// </summary>
        public bool IsHostProcessRunning => Processes.Exists(HostProcessName);

        public virtual string ProductName
        {
            get => _ProductName;
            set => _ProductName = value;
        }

        private string GetHostApplicationPath()
        {
            return Path.Combine(_ExeLocationFolder, HostProcessName + ".exe");
        }

        #region IDisposable Implementation

        /// <summary>
        ///     Destruktor
        /// </summary>
        ~WCFProcessHost()
        {
            Dispose(false);
        }

        /// <summary>
        ///     Gibt intern verwendete Ressourcen frei.
        ///     Muss von dies als virtual deklariert sein, um in folgenden Klassen zu überladen.
        /// </summary>
        /// <param name="disposing">Gibt an, ob verwaltete Ressourcen freigegeben werden</param>
        protected virtual void Dispose(bool disposing)
        {
            // Called from the finalizer with false, so nothing is released there; managed objects
            // are disposed only through Dispose().
            if (!disposing)
                return;

            if (_HostProcessInstance != null)
                _HostProcessInstance.Dispose();

            if (_RestartTimerInstance != null)
                _RestartTimerInstance.Dispose();

            if (_HostProcessInterface != null)
                _HostProcessInterface.Dispose();
        }

        public void Dispose()
        {
            // Der Bereinigungscode in Dispose(bool) darf nicht bei einer Finalisierung ausgeführt werden.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        ///     Startet den externen Hostprozess neu, sofern das Neustart-Intervall abgelaufen ist
        /// </summary>
        /// <returns>true, falls kein Neustart nötig war oder der Prozess neu gestartet wurde</returns>
        public bool RestartClamAVHostIfRequired()
        {
            // The timer only raises a flag; the restart itself happens when the caller polls this
            // method, so with no polling there is no restart.
            if (!_HostProcessRestartFlagRaised)
                return true;

            if (!StopHostProcess())
                return false;

            _HostProcessRestartFlagRaised = false;

            Thread.Sleep(200);

            if (StartHostProcess())
                return true;

            return false;
        }

        /// <summary>
        ///     Startet den externen Hostprozess, sollte er noch nicht laufen
        /// </summary>
        /// <returns>true, falls der Prozess läuft oder gestartet wurde</returns>
        public bool StartHostProcess()
        {
            if (IsHostProcessRunning)
                return true;

            // The file is named by its full path in this assembly's folder: with UseShellExecute=false
            // a bare name is not looked up in the working directory (Mono finds nothing).
            var startInfo = new ProcessStartInfo
            {
                FileName = GetHostApplicationPath(),
                WorkingDirectory = _ExeLocationFolder,
                Arguments = string.Empty,
                UseShellExecute = false
            };

            _HostProcessInstance = Process.Start(startInfo);

            if (_HostProcessInstance == null)
                return false;

            _HostProcessInstance.Exited += _OnHostProcessExited;
            _HostProcessInstance.EnableRaisingEvents = true;

            Thread.Sleep(400);

            // Every start with AutoRestart on disposes the previous timer and creates a new
            // one; the default interval is 3,600,000 ms, one hour.
            if (AutoRestart)
            {
                _RestartTimerInstance?.Dispose();
                _RestartTimerInstance = new System.Timers.Timer(AutoRestartIntervall);
                _RestartTimerInstance.Elapsed += RestartTimerInstance_Elapsed;
                _RestartTimerInstance.Start();
            }

            return true;
        }

        /// <summary>
        ///     Stoppt den externen Dienstprozess, sollten er noch ausgeführt werden
        /// </summary>
        /// <returns>false, wenn z. B. der Prozess nicht gestoppt werden kann</returns>
        public bool StopHostProcess()
        {
            if (!IsHostProcessRunning)
                return true;

            try
            {
                // The process is first asked to shut down through its own control service;
                // EndpointNotFoundException is treated as the process already shutting down.
                // HostInstance describes the helper's endpoint, which the helper serves.
                _ApplicationControl.ServiceHost = HostInstance;
                _ApplicationControl.InstanceWCF.ShutdownApplication();
            }
            catch (EndpointNotFoundException)
            {
                // Der Dienst ist bereits nicht mehr erreichbar
            }

            // After waiting 10 s, the process is force-killed.
            if (!Processes.WaitForExit(HostProcessName, 10000))
                return StopAutoRestartTimerIntervalAndKillLingeringProcessIfNecessary();

            return true;
        }

        private void RestartTimerInstance_Elapsed(object obj, ElapsedEventArgs e)
        {
            _HostProcessRestartFlagRaised = true;
        }

        private bool StopAutoRestartTimerIntervalAndKillLingeringProcessIfNecessary()
        {
            var isSuccessful = false;

            if (!IsHostProcessRunning)
                return true;

            try
            {
                // Stopping the timer here means that after a forced kill, no further automatic
                // restart is flagged until the next start.
                _RestartTimerInstance?.Stop();

                Processes.Kill(HostProcessName);

                Thread.Sleep(200);

                isSuccessful = true;
            }
            catch (Exception)
            {
                isSuccessful = false;
            }

            return isSuccessful;
        }
    }
}
