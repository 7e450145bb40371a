using System;

namespace Jam.Logging
{
    public interface ILoggerFactory
    {
        ILog GetLogger(string pName);
        ILog GetLogger(Type pType);
    }
}
