/*
 * Log sink with its own settable Jam.Logging.LogLevel, taking a message, section, level and
 * exception on each Write.
 */
using System;

namespace Jam.Diagnostics.Logging
{
    public interface ILogAppender
    {
        #region public members

        Jam.Logging.LogLevel LogLevel { get; set; }

        #endregion

        #region public methods

        void Write(string pMessage, string pSection, Jam.Logging.LogLevel pLevel, Exception pException);

        #endregion
    }
}
