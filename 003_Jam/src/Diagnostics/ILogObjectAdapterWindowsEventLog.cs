/*
 * Wraps one Windows event log entry; source and time are read-only, while entry, message, type and
 * instance id are settable.
 */
using System.Diagnostics;

namespace Jam.Diagnostics
{
    public interface ILogObjectAdapterWindowsEventLog
    {
        string LogSource { get; }
        System.DateTime LogTime { get; }

        EventLogEntry EventLogEntry { get; set; }
        string LogMessage { get; set; }
        EventLogEntryType LogType { get; set; }

        long InstanceId { get; set; }
    }
}
