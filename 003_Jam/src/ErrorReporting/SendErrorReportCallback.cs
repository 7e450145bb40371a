/*
 * Receives the EnhancedUnhandledExceptionEventArgs for an error report to send.
 */
using Jam.Forms;

namespace Jam.ErrorReporting
{
    public delegate void SendErrorReportCallback(EnhancedUnhandledExceptionEventArgs pEventArgs);
}
