/*
 * Creates a new DebugLogger on each call, named by the string or by the type's full name.
 */
using System;

namespace Jam.Diagnostics.Logging
{
    public class DebugLoggerFactory: ILoggerFactory
    {
        public ILog GetLogger(string pName)
        {
            return new DebugLogger(pName);
        }

        public ILog GetLogger(Type pType)
        {
            // FullName is read directly, so a null type throws.
            return new DebugLogger(pType.FullName);
        }
    }
}
