using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Jam.Logging;

namespace Jam.Diagnostics.Logging
{
    using LogLevel = Jam.Logging.LogLevel;

    /// <summary>
    /// Implements an ILogAppender object to send information to Windows event viewer
    /// </summary>
    public class EventLogAppender : BaseAppender
    {
        /// <summary>
        /// False means entries go to the product's own event log, not the Windows application log.
        /// </summary>
        private bool mUseApplicationLog = false;

        /// <summary>
        /// Gets or sets the log name.
        /// </summary>
        /// <value>The log name.</value>
        public static string LogName
        {
            get
            {
                return SimpleWindowsEventLog.Name;
            }

            set
            {
                SimpleWindowsEventLog.Name = value;
            }
        }

        public static string LogNameAlternative
        {
            get
            {
                return SimpleWindowsEventLog.AlternativeName;
            }

            set
            {
                SimpleWindowsEventLog.AlternativeName = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if we want to use application log registered (Personal Jam Log) or Windows application log.
        /// By default, JAM application register a created log Personal Jam Log if necessary and send all logs to this
        /// log file, but we could send logs to application windows log adding 'EventLog' appender defining this property
        /// as true
        /// </summary>
        public bool UseApplicationLog
        {
            get
            {
                return mUseApplicationLog;
            }

            set
            {
                mUseApplicationLog = value;
            }
        }

        /// <summary>
        /// Writes a line into current appender.
        /// </summary>
        /// <param name="pMessage">Associated message of log operation</param>
        /// <param name="pSection">Section (category or layer) where the message was triggered</param>
        /// <param name="pLevel">Level of error evaluated with LogLevel enum. Used to setup event severity</param>
        /// <param name="pException">Exception that was triggered</param>
        public override void Write(string pMessage, string pSection, LogLevel pLevel, System.Exception pException)
        {
            // This class writes directly, so it repeats the level filter itself.
            if (pLevel < LogLevel)
            {
                return;
            }

            // The names come from the product name with spaces removed, filled in lazily on the
            // first write. Only one missing name is filled per call, so if both are empty,
            // AlternativeName is set on a later write.
            if (string.IsNullOrEmpty(SimpleWindowsEventLog.Name))
            {
                // An empty product name means names cannot be derived, so this throws instead of
                // creating an unnamed log.
                if (string.IsNullOrEmpty(BrineFen.CoreObject.Product))
                {
                    throw new InvalidOperationException("Cannot setup right alternative name for Windows Event Viewer when JAM is not properly initialized");
                }

                var lCorrectNamePrefix = BrineFen.CoreObject.Product.Replace(" ", string.Empty);
                SimpleWindowsEventLog.Name = lCorrectNamePrefix;
            }
            else if (string.IsNullOrEmpty(SimpleWindowsEventLog.AlternativeName))
            {
                if (string.IsNullOrEmpty(BrineFen.CoreObject.Product))
                {
                    throw new InvalidOperationException("Cannot setup right name for Windows Event Viewer when JAM is not properly initialized");
                }

                // For example, product "My App" gives "Personal MyApp Log".
                SimpleWindowsEventLog.AlternativeName = string.Concat("Personal ", BrineFen.CoreObject.Product.Replace(" ", string.Empty), " Log");
            }
            else
            {
                // This assigns the property its own value, which runs any logic in its setter.
                SimpleWindowsEventLog.AlternativeName = SimpleWindowsEventLog.AlternativeName;
            }

            if (mUseApplicationLog)
            {
                SimpleWindowsEventLog.LogToWindowsApplicationLog(GetEventLogMessage(pMessage, pSection, pLevel, pException), GetEventLogSeverity(pLevel));
            }
            else
            {
                SimpleWindowsEventLog.Write(GetEventLogMessage(pMessage, pSection, pLevel, pException), GetEventLogSeverity(pLevel));
            }
        }

        /// <summary>
        /// The fields use fixed English labels and invariant culture, so entries read the same on
        /// any system locale.
        /// </summary>
        private static string GetEventLogMessage(string pMessage, string pSection, LogLevel pLevel, System.Exception pException)
        {
            var lSb = new StringBuilder();

            lSb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1}", "Level", pLevel.ToString()));
            lSb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1}", "Section", pSection));
            lSb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1}", "Message", pMessage));

            if (pException != null)
            {
                lSb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1}", "Exception", PrintableException.BuildString(pException, false)));
            }

            return lSb.ToString();
        }

        private static System.Diagnostics.EventLogEntryType GetEventLogSeverity(LogLevel pLevel)
        {
            // Debug and levels up to Warning map to Information, Warning up to Fail to Warning,
            // and Fail up to None to Error. None and anything below Debug throw.
            if (pLevel >= LogLevel.Debug && pLevel < LogLevel.Warning)
            {
                return EventLogEntryType.Information;
            }
            else if (pLevel >= LogLevel.Warning && pLevel < LogLevel.Fail)
            {
                return EventLogEntryType.Warning;
            }
            else if (pLevel >= LogLevel.Fail && pLevel < LogLevel.None)
            {
                return EventLogEntryType.Error;
            }

            throw new ArgumentOutOfRangeException("pLevel", "Invalid loglevel for conversion");
        }
    }
}
