/*
 * Converts Windows event log severities into the library's EventLogLevel. One method converts the
 * classic EventLogEntryType, and the other reads the numeric Level of an Eventing.Reader
 * EventRecord. Anything either method does not match falls back to Information.
 */
using Jam.Logging;
using System.Collections.Generic;
using System.Diagnostics;

namespace Jam.Diagnostics.Logging.WindowsEventLog
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Error maps to Critical and FailureAudit maps to Error, while Information and
        /// SuccessAudit both land in the default Information.
        /// </summary>
        public static EventLogLevel ConvertToEventLogLevel(this EventLogEntryType pType)
        {
            switch (pType)
            {
                case EventLogEntryType.Error:
                    return EventLogLevel.Critical;

                case EventLogEntryType.Warning:
                    return EventLogLevel.Warning;

                case EventLogEntryType.FailureAudit:
                    return EventLogLevel.Error;

                default:
                    return EventLogLevel.Information;
            }
        }

        public static EventLogLevel GetEventLogLevel(this System.Diagnostics.Eventing.Reader.EventRecord pEventRecord)
        {
            // A null record yields Information instead of throwing.
            if (pEventRecord == null)
            {
                return EventLogLevel.Information;
            }

            byte? level = pEventRecord.Level;
            if (level.HasValue)
            {
                // Level 1, 2 and 3 map to Critical, Error and Warning; a null level, 0, 4 or any
                // other value yields Information.
                switch (level.GetValueOrDefault())
                {
                    case 1:
                        return EventLogLevel.Critical;

                    case 2:
                        return EventLogLevel.Error;

                    case 3:
                        return EventLogLevel.Warning;
                }
            }
            return EventLogLevel.Information;
        }
    }
}
