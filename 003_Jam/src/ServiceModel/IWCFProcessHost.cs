/*
 * COM-visible host for a process named by HostProcessName that carries a WCFServiceHost: start or
 * stop it, toggle AutoRestart with a read-only interval, and reach it through ApplicationControl.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Jam.ServiceModel
{
    [ComVisible(true)]
    [Guid("12AEB6A0-123C-4221-8026-CED61F1470FE")]
    public interface IWCFProcessHost
    {
        IApplicationControl ApplicationControl { get; }
        bool AutoRestart { get; set; }
        int AutoRestartIntervall { get; }

        WCFServiceHost HostInstance { [MethodImpl(MethodImplOptions.Synchronized)] get; }

        string HostProcessName { get; }
        string ProductName { get; set; }

        bool RestartClamAVHostIfRequired();
        bool StartHostProcess();

        bool StopHostProcess();
    }
}
