using System;
using System.Collections.Generic;

namespace Jam.Diagnostics.Logging
{
    using LogLevel = Jam.Logging.LogLevel;

    /// <summary>
    /// Static entry point for section-tagged logging: every call is handed to each appender in
    /// Appenders together with the current LogSection (set by <see cref="Jam.Diagnostics.Logging.LogSection"/>).
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Appenders returns this list itself, so an appender added there receives the next
        /// message.
        /// </summary>
        private static readonly IList<ILogAppender> mAppenders = new List<ILogAppender>();

        /// <summary>
        /// Gets the appenders every message is written to.
        /// </summary>
        public static IList<ILogAppender> Appenders
        {
            get
            {
                return mAppenders;
            }
        }

        /// <summary>
        /// Gets or sets the section (category or layer) the following messages are tagged with.
        /// </summary>
        public static string LogSection { get; set; }

        public static void LogDebug(string pMessage)
        {
            Write(pMessage, null, LogLevel.Debug, null);
        }

        public static void LogInfo(string pMessage, string pDetail = null)
        {
            Write(pMessage, pDetail, LogLevel.Information, null);
        }

        public static void LogWarning(string pMessage, string pDetail = null)
        {
            Write(pMessage, pDetail, LogLevel.Warning, null);
        }

        public static void LogError(string pMessage, Exception pException = null)
        {
            // Errors are written with LogLevel.Fail.
            Write(pMessage, null, LogLevel.Fail, pException);
        }

        private static void Write(string pMessage, string pDetail, LogLevel pLevel, Exception pException)
        {
            // For example, "Saved" with detail "3 files" gives "Saved 3 files". A null detail
            // leaves the message unchanged, while an empty one adds a trailing space.
            string lMessage = pDetail == null ? pMessage : pMessage + " " + pDetail;

            // With no appenders, the message goes nowhere.
            foreach (ILogAppender lAppender in mAppenders)
            {
                // LogSection is static and read for each appender, so a message carries whatever
                // section is set at that moment, whichever thread set it.
                lAppender.Write(lMessage, LogSection, pLevel, pException);
            }
        }
    }
}
