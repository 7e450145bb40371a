using Jam.Utils;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Jam.Diagnostics
{
	/// <summary>
	/// This is the base class for a Windows Event Log logger. The class can be
	/// inherited to implement a custom object type.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class LogObjectBaseWindowsEventLog<T> : ILogWindowsEventLog
		where T : class, ILogObjectAdapterWindowsEventLog, new()
	{
		/// <summary>
		/// Creates a default log message object.
		/// </summary>
		public LogObjectBaseWindowsEventLog()
		{
			m_LogLevel = LogLevel.Detailed;
		}

		/// <summary>
		/// This form of constructor is used to read an event log message
		/// entity and convert it back to a usable logger message object.
		/// </summary>
		public LogObjectBaseWindowsEventLog(EventLogEntry pEventLogEntry)
		{
			m_LogLevel = LogLevel.Detailed;

			// An entry with attached bytes is rebuilt from its serialized data, and the message
			// and source come from that data. An entry without bytes falls back to its text and
			// the default source, as does an entry whose bytes cannot be read back.
			if (pEventLogEntry.Data.Length > 0 && (Data = DeserializeData(pEventLogEntry)) != null)
			{
				Data.EventLogEntry = pEventLogEntry;
				EventSource = pEventLogEntry.Source;
				EventMessage = Data.LogMessage;
			}
			else
			{
				EventMessage = pEventLogEntry.Message;
				EventSource = SimpleWindowsEventLog.DefaultSource;
			}

			EventLogEntry = pEventLogEntry;
		}

		/// <summary>
		/// Declares a new log message using a specified event source, event
		/// message, and data object.
		/// </summary>
		public LogObjectBaseWindowsEventLog(
			string eventSource,
			string eventMessage,
			T data)
		{
			// Null or empty arguments leave the field unset. EventSource then reads as
			// string.Empty, which gives an id of 1.
			if (!string.IsNullOrEmpty(eventSource))
				EventSource = eventSource;

			if (!string.IsNullOrEmpty(eventMessage))
				EventMessage = eventMessage;

			if (data != null)
			{
				// The entry is taken from the data object, so a message built from data read back
				// from the log keeps its link to that entry.
				EventLogEntry = data.EventLogEntry;
				Data = data;
			}
		}

		/// <summary>
		/// The name of an alternative Windows event log.
		/// </summary>
		[System.ComponentModel.DefaultValue("IxbeBex")]
		public static string AlternativeWindowEventLogName
		{
			get { return WindowsEventLogData.AlternativeName; }
			set { WindowsEventLogData.AlternativeName = value; }
		}

		/// <summary>
		/// When debug mode is on, the event log records additional messaging
		/// as defined by the code calling the log routines.
		/// </summary>
		public static bool DebugMode
		{
			get { return SimpleWindowsEventLog.DebugMode; }
			set { SimpleWindowsEventLog.DebugMode = value; }
		}

		/// <summary>
		/// The Microsoft Windows EventLog object
		/// </summary>
		[NonSerialized]
		private static EventLog s_WindowsEventLog;

		/// <summary>
		/// The data object attached to this log message.
		/// </summary>
		private T m_Data;

		/// <summary>
		/// This holds the event log entry.
		/// </summary>
		private EventLogEntry m_EventLogEntry;

		/// <summary>
		/// This refers to some type of event log message type. See <seealso
		/// cref="LogType" />
		/// </summary>
		private EventLogEntryType m_EventLogEntryType;

		/// <summary>
		/// This is the event message property.
		/// </summary>
		private string m_eventMessage;

		/// <summary>
		/// This holds the event source for this event log message.
		/// </summary>
		private string m_eventSource;

		/// <summary>
		/// The log level, which is either <code>Brief</code>,
		/// <code>Notice</code>, or <code>Detailed</code>.
		/// </summary>
		private LogLevel m_LogLevel = LogLevel.Detailed;

		/// <summary>
		/// Get or set the main application event log.
		/// </summary>
		public static string WindowsEventLogName
		{
			get { return WindowsEventLogData.Name; }
			set { WindowsEventLogData.Name = value; }
		}

		/// <summary>
		/// The on-demand static Windows event log method.
		/// </summary>
		public static EventLog WindowsEventLog
			=> s_WindowsEventLog ?? (s_WindowsEventLog = SimpleWindowsEventLog.WindowsEventLog);

		/// <summary>
		/// Strongly typed data object for the event log.
		/// </summary>
		public T Data
		{
			get { return m_Data; }
			set { m_Data = value; }
		}

		/// <summary>
		/// This is the EventLog entry that this log object was built from.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public EventLogEntry EventLogEntry
		{
			get { return m_EventLogEntry; }
			set { m_EventLogEntry = value; }
		}

		/// <summary>
		/// The event message.
		/// </summary>
		public string EventMessage
		{
			get { return m_eventMessage; }
			set { m_eventMessage = value; }
		}

		/// <summary>
		/// Returns the event source, or if null it returns string.Empty.
		/// </summary>
		public string EventSource
		{
			get { return m_eventSource ?? string.Empty; }
			set { m_eventSource = value; }
		}

		/// <summary>
		/// Returns a number between 0 and 65534 computed from the event source.
		/// </summary>
		public int EventSourceID
			=> GetEventSourceID(EventSource);

		/// <summary>
		/// The log level of this message.
		/// </summary>
		public LogLevel LogLevel
		{
			get { return m_LogLevel; }
			set { m_LogLevel = value; }
		}

		/// <summary>
		/// The type of log entry.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public EventLogEntryType LogType
		{
			get { return m_EventLogEntryType; }
			set { m_EventLogEntryType = value; }
		}

		/// <summary>
		/// Log errors to the main Windows Application Event Log. This is
		/// executed unless this property is overridden.
		/// </summary>
		protected virtual bool LogErrorsToWindowsAppLog
			=> true;

		/// <summary>
		/// Deserializes the data of the EventLogEntry to construct the data
		/// object for this specific known type.
		/// </summary>
		public static T DeserializeData(EventLogEntry pEventLogEntry)
		{
			T obj;

			try
			{
				var data = pEventLogEntry.Data;
				if (data.Length > 0)
				{
					obj = Converting.ByteArrayToObject<T>(data);
				}
				else
				{
					obj = default(T);
				}
			}
			catch (InvalidOperationException)
			{
				// If deserialization throws InvalidOperationException, the result is null rather
				// than the exception being passed on.
				return default(T);
			}

			// The entry is attached so that the rebuilt object can refer back to where it was read
			// from.
			if (obj != null)
				obj.EventLogEntry = pEventLogEntry;

			return obj;
		}

		/// <summary>
		/// Gets the numeric id for an event source, computed as a checksum of
		/// its characters.
		/// </summary>
		public static int GetEventSourceID(string pEventSource)
		{
			int len = pEventSource.Length;
			var chArray = pEventSource.ToCharArray();
			var total = 1;
			var index = 0;
			while (index < len)
			{
				// Each character adds its code times (index + 1), with a starting total of 1. For
				// "AB" the total is 1 + 65*1 + 66*2 = 198, so the id is 198.
				total += chArray[index] + chArray[index] * index;
				++index;
			}
			// ushort.MaxValue is 65535, so the modulo keeps the id between 0 and 65534. Abs is
			// applied first because a long source can push the total past int.MaxValue, and the
			// sum then wraps negative.
			int win32EventLogLimit = ushort.MaxValue;
			return System.Math.Abs(total) % win32EventLogLimit;
		}

		/// <summary>
		/// Creates a log message object and writes it to the Windows EventLog.
		/// </summary>
		public static void Write(
			string pEventSource,
			string pEventMessage,
			T pData,
			EventLogEntryType pType,
			LogLevel pLogLevel)
		{
			var obj = new LogObjectBaseWindowsEventLog<T>(pEventSource, pEventMessage, pData);
			obj.WriteEntry(pType, pLogLevel);
		}

		/// <summary>
		/// Writes a plain message to the event log, optionally as debug
		/// information.
		/// </summary>
		public static void Write(string pMessage, EventLogEntryType pType, bool pIsDebugInfo)
			=> SimpleWindowsEventLog.Write(pMessage, pType, pIsDebugInfo);

		/// <summary>
		/// Writes a plain message to the event log.
		/// </summary>
		public static void Write(string pMessage, EventLogEntryType pType)
			=> SimpleWindowsEventLog.Write(pMessage, pType);

		public ILogWindowsEventLog NewLogEntry(string pMessage)
		{
			LogObjectBaseWindowsEventLog<T> returnObjectNew = null;

			byte[] myObject = null;

			try
			{
				// The first choice is a copy made by serializing and deserializing this object. If
				// serialization throws InvalidOperationException, the copy falls back to a
				// reflection clone.
				myObject = Converting.ObjectToByteArray(this);
			}
			catch (InvalidOperationException)
			{
			}

			if (myObject != null)
				returnObjectNew = (LogObjectBaseWindowsEventLog<T>)Converting.ByteArrayToObject(myObject, GetType(), null);
			else
				returnObjectNew = Jam.Reflection.ReflectionUtils.Clone(this);

			// Only the message differs from this object; the source, level and data are carried
			// over in the copy.
			returnObjectNew.EventMessage = pMessage;

			return returnObjectNew;
		}

		/// <summary>
		/// Releases the data contents of this message.
		/// </summary>
		public void ReleaseMessageData()
			=> m_Data = default(T);

		/// <summary>
		/// Writes this LogMessage object to the Win32 Event Log.
		/// </summary>
		public void WriteEntry(EventLogEntryType pType)
			=> WriteEntry(pType, LogLevel);

		/// <summary>
		/// Writes this object to the Windows Event Log. If writing fails, the
		/// overflow policy of the log is changed and the write is retried; if
		/// that fails too and the data contents are too large, the message is
		/// written truncated without its data.
		/// </summary>
		public void WriteEntry(EventLogEntryType pType, LogLevel pLogLevel)
		{
			try
			{
				var logThis = IsToLog(pType, pLogLevel);
				if (!logThis)
					return;

				if (Data != null)
				{
					// The message is copied into Data before serializing, so that a reader can
					// rebuild EventMessage from the entry's data alone.
					Data.LogMessage = EventMessage;
				}
				else
				{
					// Without a data object the message goes out as a plain entry with no attached
					// bytes.
					Write(EventMessage, pType);
					return;
				}

				try
				{
					try
					{
						// Only the first 500 characters are written, because the full text is
						// carried in the serialized data through Data.LogMessage.
						var message = EventMessage.Length >= 500 ? EventMessage.Substring(0, 500) : EventMessage;
						var eventId = EventSourceID;
						var byteArray = GrabContents();
						WindowsEventLog.WriteEntry(message, pType, eventId, 0, byteArray);
					}
					catch (System.ComponentModel.Win32Exception)
					{
						// A Win32Exception on write is treated as a full log. Switching to
						// OverwriteAsNeeded lets new entries replace old ones, and the write is
						// retried once.
						WindowsEventLog
							.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, WindowsEventLog.MinimumRetentionDays);
						try
						{
							var eventMessage = EventMessage.Length >= 500 ? EventMessage.Substring(0, 500) : EventMessage;
							// The retry uses event id 0 instead of the source id.
							WindowsEventLog.WriteEntry(eventMessage, pType, 0, 0, GrabContents());
						}
						catch (System.ComponentModel.Win32Exception exc)
						{
							// 62500 bytes is the cut-off for treating the data as too large. Above
							// it the data is dropped and the message is written alone, trimmed to
							// 63000 characters.
							if (GrabContents().Length > 62500)
							{
								Write($"{Properties.Resources.LogToEvtLogError}trimming data", EventLogEntryType.Error);
								Write(EventMessage.Length > 63000 ? EventMessage.Substring(0, 63000) : EventMessage, pType);
							}
							else
							{
								var message = string.Concat(
									Properties.Resources.LogToEvtLogError,
									exc != null ? exc.ToString() : null,
									new StackTrace().ToString(),
									Environment.NewLine,
									@"Byte Array Size: ",
									GrabContents().Length.ToString(CultureInfo.CurrentCulture));
								Write(message, EventLogEntryType.Error);
							}
						}
					}

					// Errors are also copied to the main application log unless a derived class
					// turns LogErrorsToWindowsAppLog off.
					if (pType == EventLogEntryType.Error)
					{
						if (LogErrorsToWindowsAppLog)
						{
							SimpleWindowsEventLog.LogToWindowsApplicationLog(EventMessage, pType);
						}
					}
				}
				catch (Exception exc)
				{
					// Any other failure while writing is reported as an error entry instead of
					// being thrown to the caller.
					Write(Properties.Resources.LogToEvtLogError + exc, EventLogEntryType.Error);
				}
			}
			finally
			{
				// The data is released whether the write succeeds, fails or is skipped by IsToLog.
				// Any further use of this instance after WriteEntry sees Data as null.
				ReleaseMessageData();
			}
		}

		/// <summary>
		/// This function determines if this log message object should be written
		/// to the Event Log. Derived classes can override it.
		/// </summary>
		/// <param name="pType">
		/// This is the event log entry type, which is always one of <see
		/// cref="EventLogEntryType" />: Error, Warning, Information,
		/// SuccessAudit, and FailureAudit.
		/// </param>
		/// <param name="pLogLevel">The log level of the message.</param>
		protected virtual bool IsToLog(EventLogEntryType pType, LogLevel pLogLevel)
			=> true;

		/// <summary>
		/// Grab the contents from the class instance - the DataContents.
		/// </summary>
		private byte[] GrabContents()
		{
			try
			{
				return Converting.ObjectToByteArray(Data);
			}
			catch (InvalidOperationException exc)
			{
				// Only an InvalidOperationException wrapping an ArgumentException gets one retry
				// of the serialization. If the retry fails the same way, null is returned; every
				// other failure is rethrown.
				if (exc.InnerException.GetType() == typeof(ArgumentException))
				{
					try
					{
						return Converting.ObjectToByteArray(Data);
					}
					catch (InvalidOperationException exc2)
					{
						if (exc2.InnerException.GetType() == typeof(ArgumentException))
							return null;
						else
							throw;
					}
				}
				else
				{
					throw;
				}
			}
		}
	}
}
