namespace Jam.Diagnostics.Logging
{
    /// <summary>
    /// Level of logging. This can be used to limit the messages being logged.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// For very fine grained logging.
        /// Designed for log messages within methods, example: print values of loop counters.
        /// </summary>
        Debug   = 100,
        
        /// <summary>
        /// Designed for input and output of methods, example target server address.
        /// </summary>
        Detailed = 200,

        /// <summary>
        /// Designed for input and output of methods, example target server address.
        /// </summary>
        Info = 300,

        /// <summary>
        /// For handled exceptions.
        /// </summary>
        Warning = 400,
        /// <summary>
        /// Warn is an alias of Warning; both have the value 400, so they compare and switch as the
        /// same level.
        /// </summary>
        Warn = 400,

        /// <summary>
        /// For handled exceptions.
        /// </summary>
        Error = 500,

        /// <summary>
        /// For unhandled exceptions.
        /// </summary>
        Fatal = 550,

        /// <summary>
        /// The level given to turn logging off.
        /// </summary>
        Silent = 600,
        /// <summary>
        /// Off is an alias of Silent. As a threshold, 600 is above every writing level, so all
        /// output is disabled.
        /// </summary>
        Off = 600
    }
}
