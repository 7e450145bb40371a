/*
 * Writes log entries to the Windows event log through the static SimpleWindowsEventLog, formatting
 * each entry as labelled text. Both Write overloads first fill in any missing log name and
 * alternative name from the core object's Product, so the first write sets those static names for
 * all instances. They then build the text with GetEventLogMessage and map the level with
 * LogLevelToEventLogEntryType. UseApplicationLog selects between the Windows application log and
 * the configured log.
 */
namespace Jam.Diagnostics.Logging.GenericLog.Appender {
    using Jam;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System;
    using System.Text;

    public class GenericEventLogAppender : GenericAppenderBase {
        private bool useApplicationLog;

        /// <summary>
        /// Static, so changing it here changes the log name that every appender instance and every
        /// other user of SimpleWindowsEventLog sees.
        /// </summary>
        public static string LogName {
            get => SimpleWindowsEventLog.Name;
            set => SimpleWindowsEventLog.Name = value;
        }

        public static string LogNameAlternative {
            get => SimpleWindowsEventLog.AlternativeName;
            set => SimpleWindowsEventLog.AlternativeName = value;
        }

        /// <summary>
        /// When true, entries go to the Windows application log instead of the log named by
        /// LogName.
        /// </summary>
        public bool UseApplicationLog {
            get => useApplicationLog;
            set => useApplicationLog = value;
        }

        //
        // Method(s)
        //
        public override void Write<T>(string pMessage, Jam.Logging.LogLevel pLevel, string pCategory, Exception pException, T pLogObject) {
            // Fills in the log name only when it is still empty, so a name set through LogName is
            // kept; Product must then be non-empty or the write fails before anything is logged.
            if (string.IsNullOrEmpty(SimpleWindowsEventLog.Name)) {
                if (string.IsNullOrEmpty(BrineFen.CoreObject.Product)) {
                    throw new InvalidOperationException("Product property of the core object cannot be empty to use it as EventLog name.");
                }

                // For example, a Product of "Shop" with no LOGTAG in it gives a log name of
                // "Shop".
                SimpleWindowsEventLog.Name = BrineFen.CoreObject.Product.Replace(LoggerCore.LOGTAG, string.Empty);
            }

            if (string.IsNullOrEmpty(SimpleWindowsEventLog.AlternativeName)) {
                if (string.IsNullOrEmpty(BrineFen.CoreObject.Product)) {
                    throw new InvalidOperationException("Product property of the core object cannot be empty to use it as alternative EventLog name.");
                }

                // With the same Product, the alternative name becomes "Alt-Shop".
                SimpleWindowsEventLog.AlternativeName = "Alt-" + BrineFen.CoreObject.Product.Replace(LoggerCore.LOGTAG, string.Empty);
            } else {
                SimpleWindowsEventLog.AlternativeName = SimpleWindowsEventLog.AlternativeName;
            }

            // The extra object is added as its ToString text on a new line; a null object adds
            // nothing.
            string vMessage = pMessage + (pLogObject != null ? "\r\nAdditional Object: " + pLogObject.ToString() : string.Empty);

            // The loop body ends in return, so it runs at most once and acts as an if that skips
            // the write to the configured log.
            while (UseApplicationLog) {
                SimpleWindowsEventLog.LogToWindowsApplicationLog(GetEventLogMessage(vMessage, pCategory, pLevel,
                    pException), LogLevelToEventLogEntryType(pLevel));
                return;
            }
            SimpleWindowsEventLog.Write(GetEventLogMessage(vMessage, pCategory, pLevel, pException),
                LogLevelToEventLogEntryType(pLevel));
        }


        /// <summary>
        /// Same steps as the generic overload, but without the additional object text.
        /// </summary>
        public override void Write(string pMessage, Jam.Logging.LogLevel pLevel, string pCategory, Exception pException) {
            if (string.IsNullOrEmpty(SimpleWindowsEventLog.Name)) {
                if (string.IsNullOrEmpty(BrineFen.CoreObject.Product)) {
                    throw new InvalidOperationException("Product property of the core object cannot be empty to use it as EventLog name.");
                }
                SimpleWindowsEventLog.Name = BrineFen.CoreObject.Product.Replace(LoggerCore.LOGTAG, string.Empty);
            }

            if (string.IsNullOrEmpty(SimpleWindowsEventLog.AlternativeName)) {
                if (string.IsNullOrEmpty(BrineFen.CoreObject.Product)) {
                    throw new InvalidOperationException("Product property of the core object cannot be empty to use it as alternative EventLog name.");
                }
                SimpleWindowsEventLog.AlternativeName = "Alt-" + BrineFen.CoreObject.Product.Replace(LoggerCore.LOGTAG, string.Empty);
            } else {
                SimpleWindowsEventLog.AlternativeName = SimpleWindowsEventLog.AlternativeName;
            }

            while (UseApplicationLog) {
                SimpleWindowsEventLog.LogToWindowsApplicationLog(GetEventLogMessage(pMessage, pCategory, pLevel,
                    pException), LogLevelToEventLogEntryType(pLevel));
                return;
            }

            SimpleWindowsEventLog.Write(GetEventLogMessage(pMessage, pCategory, pLevel, pException),
                LogLevelToEventLogEntryType(pLevel));
        }

        /// <summary>
        /// Builds one "Name = value" line each for the message, category and level, plus an
        /// Exception line when an exception is given. Values use the invariant culture.
        /// </summary>
        private static string GetEventLogMessage(string pMessage, string pCategory, Jam.Logging.LogLevel pLevel, Exception pException) {
            StringBuilder vBuilder = new StringBuilder();

            // Each nested loop ends in break, so the body runs exactly once.
            while (true) {
                while (true) {
                    vBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} = {1}", "Core", pMessage));
                    vBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} = {1}", "Category", pCategory));
                    vBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} = {1}", "Level", pLevel.ToString()));

                    while (pException != null) {
                        vBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} = {1}", "Exception",
                            PrintableException.BuildString(pException, false)));
                        break;
                    }

                    break;
                }
                break;
            }

            return vBuilder.ToString();
        }

        /// <summary>
        /// Maps numeric level ranges to entry types; for example, a level value of 450 falls in 400
        /// to 499 and becomes Warning.
        /// </summary>
        private static EventLogEntryType LogLevelToEventLogEntryType(Jam.Logging.LogLevel pLogLevel) {
            int vLevel = (int)pLogLevel;

            if (100 <= vLevel && vLevel < 400) {
                return EventLogEntryType.Information;
            }

            if (400 <= vLevel && vLevel < 500) {
                return EventLogEntryType.Warning;
            }

            if (500 <= vLevel && vLevel < 600) {
                return EventLogEntryType.Error;
            }

            // Values below 100 or at 600 and above throw, so the write fails rather than logging
            // with a guessed type.
            throw new ArgumentOutOfRangeException("Logging.LogLevel", "Not known as Jam.Logging.LogLevel value");
        }
    }
}
