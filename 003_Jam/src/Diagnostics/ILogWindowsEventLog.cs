/*
 * COM-visible contract for writing Windows event log entries: set EventSource and EventMessage, or
 * call NewLogEntry, which returns an ILogWindowsEventLog, then call WriteEntry. Both WriteEntry
 * overloads are hidden from COM.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Jam.Diagnostics
{
    [ComVisible(true)]
    [Guid("3E040D08-9402-426F-83F1-2EB0E3EEA1AC")]
    public interface ILogWindowsEventLog
    {
        string EventSource { get; set; }
        string EventMessage { get; set; }

        ILogWindowsEventLog NewLogEntry(string pMessage);
        
        void ReleaseMessageData();

        [ComVisible(false)]
        void WriteEntry(EventLogEntryType pType);
        [ComVisible(false)]
        void WriteEntry(EventLogEntryType pType, LogLevel pLogLevel);
    }
}
