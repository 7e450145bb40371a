using System;
using System.Globalization;
using Jam.Diagnostics;
using Jam.Properties;

namespace Jam.ProcessControlling.Controllers
{
    public abstract partial class MultiProcessControllerBase<TProcess>
    {
        /// <summary>
        /// Handles the command to kill the controlled process with the specified internal ID. An unknown ID is
        /// only logged; a failed kill is logged as an error.
        /// </summary>
        /// <param name="pInternalProcessId">The internal ID of the controlled process to kill.</param>
        protected virtual void HandleKillProcessCommand(Guid pInternalProcessId)
        {
            var processToKill = RetrieveProcessWithIdForCommandHandling(pInternalProcessId, nameof(HandleKillProcessCommand));
            if (processToKill == null)
            {
                return;
            }
            string failure;
            try
            {
                if (processToKill.Kill())
                {
                    return;
                }
                failure = processToKill.State.ToString();
            }
            catch (Exception ex)
            {
                failure = ex.ToString();
            }
            SimpleWindowsEventLog.Write(string.Format(CultureInfo.CurrentCulture, Resources.SimpleProcessManagerBase_HandleKillProcessCommand_Process_manager__0__failed_to_kill_process__1_____2_, QueuedCommandWorkerId, pInternalProcessId, failure), System.Diagnostics.EventLogEntryType.Error);
        }
    }
}
