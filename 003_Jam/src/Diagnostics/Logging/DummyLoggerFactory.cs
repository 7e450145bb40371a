using Jam.Logging;

namespace Jam.Diagnostics.Logging
{
    /// <summary>
    /// Implements the <see cref="ILoggerFactory"/> which always creates the same dummy logger. 
    /// </summary>
    public class DummyLoggerFactory : ILoggerFactory
    {
        #region Private fields

        /// <summary>
        /// One shared instance for the whole process; static initialisation runs once.
        /// </summary>
        private static readonly ILog cLogger = new DummyLogger();

        #endregion Private fields

        #region Public methods

        /// <summary>
        /// The name is ignored; every caller gets the same logger.
        /// </summary>
        public ILog GetLogger(string pName)
        {
            return cLogger;
        }

        /// <summary>
        /// The type is ignored, same as the name-based overload.
        /// </summary>
        public ILog GetLogger(System.Type pType)
        {
            return cLogger;
        }

        #endregion Public methods
    }
}
