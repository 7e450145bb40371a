namespace Jam.Diagnostics.Logging.WindowsEventLog
{
  using System;
  using System.Diagnostics.Eventing.Reader;
  using System.Text;
  using Jam.ExtensionMethods;

  /// <summary>
  /// Utility class for handling EventLog data
  /// </summary>
  public static class EventLogData
  {
    /// <summary>
    /// Checks for any new errors to be reported in the event log since the specified date/time
    /// </summary>
    /// <typeparam name="T">The expected Type of the Data parameter (must be serializable)</typeparam>
    /// <param name="pLogAgeInMilliseconds">The age log age (in milliseconds) since which to start checking for recent error messages</param>
    /// <returns>A string containing the details of any recent event log errors</returns>
    public static string GetRecentErrorsFromEventLog<T>(int pLogAgeInMilliseconds)
    {
      long logAgeInMs = pLogAgeInMilliseconds;
      string queryString = "*[System[TimeCreated[timediff(@SystemTime) <= {1}]]]".FormatString(SimpleWindowsEventLog.WindowsEventLog.Log, logAgeInMs);
      
      // ReverseDirection makes the reader return the newest events first, so the text lists the
      // most recent entry first.
      using (EventLogReader eventLogReader = new EventLogReader(new EventLogQuery(SimpleWindowsEventLog.WindowsEventLog.Log, PathType.LogName, queryString) { ReverseDirection = true }))
      {
        // The selector reads only the event's binary data, so GetPropertyValues returns a one-item list
        // that is read at index 0.
        using (EventLogPropertySelector properties = new EventLogPropertySelector(new[] { "Event/EventData/Binary", }))
        {
          StringBuilder resultBuilder = new StringBuilder();
          EventRecord eventRecord = eventLogReader.ReadEvent();
          while (eventRecord != null)
          {
            // GetPropertyValues exists only on EventLogRecord, so the EventRecord from ReadEvent
            // is cast to it here.
            EventLogRecord logRecord = (EventLogRecord)eventRecord;
            byte[] data = (byte[])logRecord.GetPropertyValues(properties)[0];
            string description = logRecord.FormatDescription();
            // Deserialized data replaces the formatted description when present. If conversion
            // throws InvalidOperationException, the description is kept; any other exception ends
            // the whole read.
            if ((data != null) && (data.Length > 0))
            {
              try
              {
                T dataString = Jam.Utils.Converting.ByteArrayToObject<T>(data);
                description = dataString.ToString();
              }
              catch (InvalidOperationException)
              {
              }
            }

            // A record with no creation time makes TimeCreated.Value throw.
            resultBuilder.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} - {1}{2}", logRecord.TimeCreated.Value.ToString(System.Globalization.CultureInfo.CurrentCulture), description, System.Environment.NewLine);

            eventRecord = eventLogReader.ReadEvent();
          }

          // Returns an empty string when no events match the query.
          return resultBuilder.ToString();
        }
      }
    }
  }
}
