/*
 * Forwards System.Diagnostics trace events to a logger taken from LogManager under the listener's
 * name. Plain Write and WriteLine text is dropped. TraceEvent and TraceData first pass through the
 * optional Filter, then LogTrace maps the event type to a log level.
 */
namespace Jam.Diagnostics.Logging
{
  using System;
  using System.Diagnostics;
  using System.Globalization;
  using Jam.ExtensionMethods;
  using Jam.Logging;

  public class LogTraceListener : TraceListener
  {
    public LogTraceListener(string pName)
    {
      if (string.IsNullOrEmpty(pName) != false)
      {
        throw new ArgumentNullException("Name must be provided - used to determine log name");
      }
      
      // The listener name is the logger name, so each configured listener logs under its own name.
      this.logger = LogManager.GetLogger(pName);
    }

    /// <summary>
    /// Raw trace text is ignored; only typed events and data reach the logger.
    /// </summary>
    public override void Write(string pMessage)
    {
    }

    public override void WriteLine(string pMessage)
    {
    }

    public override void TraceEvent(TraceEventCache pEventCache, string pSource, TraceEventType pEventType, int pID, string pMessage)
    {
      // Checks the filter with no format arguments and logs the message as a format argument, so
      // both TraceEvent overloads share one level mapping.
      if (this.ShouldLogTrace(pEventCache, pSource, pEventType, pID, pMessage) == false)
      {
        return;
      }

      this.LogTrace(pEventType, "{0}", pMessage);
    }

    public override void TraceEvent(TraceEventCache pEventCache, string pSource, TraceEventType pEventType, int pID, string pFormat, params object[] pArgs)
    {
      if (this.ShouldLogTrace(pEventCache, pSource, pEventType, pID, pFormat, pArgs) == false)
      {
        return;
      }

      this.LogTrace(pEventType, pFormat, pArgs);
    }

    public override void TraceData(TraceEventCache pEventCache, string pSource, TraceEventType pEventType, int pID, object pData)
    {
      // Wraps the single object in an array so both TraceData overloads share one filter check and
      // one formatting path.
      this.TraceData(pEventCache, pSource, pEventType, pID, new object[] { pData });
    }

    public override void TraceData(TraceEventCache pEventCache, string pSource, TraceEventType pEventType, int pID, params object[] pDataArray)
    {
      // The filter gets no message and no format arguments, only the data array.
      if (this.ShouldLogTrace(pEventCache, pSource, pEventType, pID, default(string), default(object[]), default(object), pDataArray) == false)
      {
        return;
      }

      // A null data array still logs an event, with empty text.
      string formatString = string.Empty;
      if (pDataArray != null)
      {
        formatString = pDataArray.ToString("{0}", null);
      }

      // The formatted data goes in as an argument to "{0}", not as the format string itself.
      this.LogTrace(pEventType, "{0}", formatString);
    }

    private bool ShouldLogTrace(TraceEventCache pEventCache, string pSource, TraceEventType pEventType, int pID, string pMessage, object[] pFormatArgs = null, object pData = null, object[] pDataArray = null)
    {
      // With no filter configured, every event is passed on to the logger.
      if (this.Filter == null)
      {
        return true;
      }

      return this.Filter.ShouldTrace(pEventCache, pSource, pEventType, pID, pMessage, pFormatArgs, pData, pDataArray);
    }

    private void LogTrace(TraceEventType pEventType, string pFormat, params object[] pFormatArgs)
    {
      // Critical maps to Fatal, Error to Error, Warning to Warn, Information to Info and Verbose
      // to Debug.
      switch (pEventType)
      {
        case TraceEventType.Critical:
          this.logger.FatalFormat(pFormat, pFormatArgs);
          break;

        case TraceEventType.Error:
          this.logger.ErrorFormat(pFormat, pFormatArgs);
          break;

        case TraceEventType.Warning:
          this.logger.WarnFormat(pFormat, pFormatArgs);
          break;

        case TraceEventType.Information:
          this.logger.InfoFormat(pFormat, pFormatArgs);
          break;

        case TraceEventType.Verbose:
          this.logger.DebugFormat(pFormat, pFormatArgs);
          break;

        // Start, Stop, Suspend, Resume and Transfer land here, so these activity events throw
        // ArgumentException out of the trace call instead of being logged.
        default:
          string message = string.Format(CultureInfo.InvariantCulture, "Event type {0} is not recognized or supported", pEventType);
          throw new ArgumentException(message, "pEventType");
     }
    }
    
    /// <summary>
    /// Set once in the constructor, and every event logs through it.
    /// </summary>
    private readonly ILog logger;
  }
}
