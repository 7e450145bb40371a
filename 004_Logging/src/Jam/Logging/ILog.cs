using System;

namespace Jam.Logging
{
    public interface ILog
    {
        IFormatProvider FormatProvider { get; set; }

        bool IsDebugEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        void Debug(object pMessage, Exception pException = null);
        void DebugFormat(string pFormat, params object[] pArgs);
        void DebugFormat(string pFormat, Exception pException, params object[] pArgs);
        void Error(object pMessage, Exception pException = null);
        void ErrorFormat(string pFormat, params object[] pArgs);
        void ErrorFormat(string pFormat, Exception pException, params object[] pArgs);
        void Fatal(object pMessage, Exception pException = null);
        void FatalFormat(string pFormat, params object[] pArgs);
        void FatalFormat(string pFormat, Exception pException, params object[] pArgs);
        void Info(object pMessage, Exception pException = null);
        void InfoFormat(string pFormat, params object[] pArgs);
        void InfoFormat(string pFormat, Exception pException, params object[] pArgs);
        void Warn(object pMessage, Exception pException = null);
        void WarnFormat(string pFormat, params object[] pArgs);
        void WarnFormat(string pFormat, Exception pException, params object[] pArgs);
    }
}
