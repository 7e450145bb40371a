/*
 * Four event log severities, from Critical (0) to Information (3).
 */
namespace Jam.Diagnostics.Logging.WindowsEventLog
{
    public enum EventLogLevel
    {
        Critical,
        Error,
        Warning,
        Information
    }
}
