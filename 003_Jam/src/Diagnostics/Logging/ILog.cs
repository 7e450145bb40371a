/*
 * Logging contract with five levels. Each level has an enabled flag plus three writers: a raw
 * message, a format string, and a format string with an exception.
 */
using System;

namespace Jam.Diagnostics.Logging
{
    /// <summary>
    /// Interface wrapping log.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Culture used to format the *Format variants' arguments; settable per logger.
        /// </summary>
        IFormatProvider FormatProvider { get; set; }

        /// <summary>
        /// Callers can check this before building an expensive message. Debug and DebugFormat also
        /// apply the check themselves in AbstractLogger.
        /// </summary>
        bool IsDebugEnabled { get; }
        void Debug(object pMessage, Exception pException = null);
        /// <summary>
        /// Without an exception argument; AbstractLogger forwards it to the other overload with a
        /// null exception.
        /// </summary>
        void DebugFormat(string pFormat, params object[] pArgs);
        void DebugFormat(string pFormat, Exception pException, params object[] pArgs);

        bool IsErrorEnabled { get; }
        void Error(object pMessage, Exception pException = null);
        void ErrorFormat(string pFormat, params object[] pArgs);
        void ErrorFormat(string pFormat, Exception pException, params object[] pArgs);

        bool IsFatalEnabled { get; }
        void Fatal(object pMessage, Exception pException = null);
        void FatalFormat(string pFormat, params object[] pArgs);
        void FatalFormat(string pFormat, Exception pException, params object[] pArgs);

        bool IsInfoEnabled { get; }
        void Info(object pMessage, Exception pException = null);
        void InfoFormat(string pFormat, params object[] pArgs);
        void InfoFormat(string pFormat, Exception pException, params object[] pArgs);

        bool IsWarnEnabled { get; }
        void Warn(object pMessage, Exception pException = null);
        void WarnFormat(string pFormat, params object[] pArgs);
        void WarnFormat(string pFormat, Exception pException, params object[] pArgs);
    }
}
