using System;
using System.Windows.Forms;

namespace Jam.ExtensionMethods
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Runs pAction on the control's thread: through Invoke when called from another thread and the
        /// handle exists, otherwise directly.
        /// </summary>
        public static void InvokeEX(this Control pControl, Action pAction)
        {
            // Invoke blocks until pAction has run on the control's thread. Without a handle,
            // pAction runs on the calling thread, whichever it is.
            if (pControl.InvokeRequired && pControl.IsHandleCreated)
                pControl.Invoke(pAction);
            else
                pAction();
        }
    }
}
