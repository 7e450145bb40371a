using System;
using System.Collections.Generic;

namespace Jam.Diagnostics.Logging.GenericLog.Interfaces
{
    using LogLevel = Jam.Logging.LogLevel;

    /// <summary>
    /// Registers appenders with their level, category and type filters and routes messages to them.
    /// </summary>
    public interface IGenericLog
    {
        #region public methods

        /// <summary>
        /// The overloads differ in filter: types, level, category, or all three.
        /// </summary>
        void AddAppender(IGenericLogAppender pAppender, params Type[] pResponsibleTypes);
        void AddAppender(IGenericLogAppender pAppender, LogLevel pLogLevel);
        void AddAppender(IGenericLogAppender pAppender, string pCategory);
        void AddAppender(IGenericLogAppender pAppender, LogLevel pLogLevel, string pCategory, IList<Type> pTypes);
        void AddAppender(IGenericLogAppender pAppender, LogLevel pLogLevel, string pCategory, Type pType);
        void AddErrorHandlingAppender(IGenericLogAppender pAppender);
        /// <summary>
        /// pErrorHandlingAppender picks which registration the entry is added to; by default it is
        /// an ordinary appender.
        /// </summary>
        void AddAppenderEntry(AppenderEntry pEntry, bool pErrorHandlingAppender = false);

        void Write<T>(LogLevel pLevel, string pMessage, ISerializableLogObjectProvider<T> pObject, Exception pException = null, string pCategory = "");
        void Write(LogLevel pLevel, string pMessage, Exception pException = null, string pCategory = "");
        /// <summary>
        /// These overloads let a caller give a category without passing null for the exception.
        /// </summary>
        void Write<T>(LogLevel pLevel, string pMessage, ISerializableLogObjectProvider<T> pObject, string pCategory);
        void Write(LogLevel pLevel, string pMessage, string pCategory);

        /// <summary>
        /// The constraint needs a provider of object; providers of another type go through
        /// Write&lt;T&gt; instead.
        /// </summary>
        void WriteError<T>(string pMessage, T pObject, Exception pException = null, string pCategory = "") where T : ISerializableLogObjectProvider<object>;
        void WriteError(string pMessage, Exception pException = null, string pCategory = "");
        void WriteDebug<T>(string pMessage, T pObject, Exception pException = null, string pCategory = "") where T : ISerializableLogObjectProvider<object>;
        void WriteDebug(string pMessage, Exception pException = null, string pCategory = "");

        #endregion
    }
}
