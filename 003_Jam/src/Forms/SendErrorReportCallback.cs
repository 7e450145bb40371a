/*
 * Receives the EnhancedUnhandledExceptionEventArgs for an error report to send.
 */
namespace Jam.Forms
{
    public delegate void SendErrorReportCallback(EnhancedUnhandledExceptionEventArgs pEventArgs);
}
