using System;
using System.Runtime.InteropServices;

namespace Jam.Interop
{
    /// <summary>
    /// Carries a .NET exception to a COM host, together with whether it ends the process.
    /// </summary>
    [ComVisible(true), Guid("A49F9577-6394-4BC9-8AB5-A75589354B40")]
    public interface IDotNetCOMExceptionWrapper
    {
        /// <summary>
        /// COM clients reach these members by their position in the interface and by its Guid. New
        /// members go at the end, and the Guid stays.
        /// </summary>
        Exception OriginalException { get; }

        bool IsTerminating { get; }

        string Message { get; }
    }

    /// <summary>
    /// Wraps an exception for <see cref="IInteropEvents.DotNetException"/>.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IDotNetCOMExceptionWrapper))]
    public class DotNetCOMExceptionWrapper : IDotNetCOMExceptionWrapper
    {
        private readonly Exception mOriginalException;
        private readonly bool mIsTerminating;

        /// <summary>
        /// pIsTerminating tells the host whether the process ends after this exception. pException
        /// is stored as given.
        /// </summary>
        public DotNetCOMExceptionWrapper(Exception pException, bool pIsTerminating)
        {
            mOriginalException = pException;
            mIsTerminating = pIsTerminating;
        }

        public Exception OriginalException
        {
            get { return mOriginalException; }
        }

        public bool IsTerminating
        {
            get { return mIsTerminating; }
        }

        /// <summary>
        /// The message of the wrapped exception; null when the thrown object was no Exception.
        /// </summary>
        public string Message
        {
            get { return mOriginalException?.Message; }
        }
    }
}
