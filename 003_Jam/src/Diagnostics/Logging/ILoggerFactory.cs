using System;

namespace Jam.Diagnostics.Logging
{
    /// <summary>
    /// Interface implemented by all factories based on <see cref="ILog"/>
    /// </summary>
    public interface ILoggerFactory
    {
        /// <summary>
        /// Create a new <see cref="ILog"/>.
        /// </summary>
        ILog GetLogger(string pName);

        /// <summary>
        /// Create a new <see cref="ILog"/>.
        /// </summary>
        ILog GetLogger(Type pType);
    }
}
