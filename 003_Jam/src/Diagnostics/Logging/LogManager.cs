/*
 * Static entry point that forwards every logger request to one replaceable factory, a
 * DebugLoggerFactory by default.
 */
using System;

namespace Jam.Diagnostics.Logging
{
    /// <summary>
    /// Provides loggers from the configured logger factory.
    /// </summary>
    public static class LogManager
    {
        private static ILoggerFactory _loggerFactory = new DebugLoggerFactory();

        /// <summary>
        /// Loggers already returned keep their factory's behaviour. Setting null makes every later
        /// GetLogger call throw NullReferenceException.
        /// </summary>
        public static ILoggerFactory LoggerFactory { get { return _loggerFactory; } set { _loggerFactory = value; } }
        
        public static ILog GetLogger<T>()
        {
            return LogManager.GetLogger(typeof(T));
        }

        public static ILog GetLogger(string pName)
        {
            return LoggerFactory.GetLogger(pName);
        }

        public static ILog GetLogger(Type pType)
        {
            return LoggerFactory.GetLogger(pType);
        }
    }
}
