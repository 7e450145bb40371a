/*
 * Receives a message with a Jam.Logging level, a category and an exception; the generic overload
 * also carries a log object of any type T.
 */
using Jam.Logging;
using System;

namespace Jam.Diagnostics.Logging.GenericLog.Interfaces
{
    public interface IGenericLogAppender
    {
        #region public methods

        void Write<T>(string pMessage, Jam.Logging.LogLevel pLevel, string pCategory, Exception pException, T pLogObject);
        void Write(string pMessage, Jam.Logging.LogLevel pLevel, string pCategory, Exception pException);

        #endregion
    }
}
