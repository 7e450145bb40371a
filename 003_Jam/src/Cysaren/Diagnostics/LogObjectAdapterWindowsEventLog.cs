using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Jam.ComponentModel;
using Jam.Properties;
using Jam.Utils;

namespace Jam.Diagnostics
{
	/// <summary>
	/// Windows event log object.
	/// </summary>
	[Serializable]
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	[ComVisible(true)]
	public abstract class LogObjectAdapterWindowsEventLog : ILogObjectAdapterWindowsEventLog
	{
		private EventLogEntry m_EventLogEntry;
		private EventLogEntryType m_EventLogEntryType = EventLogEntryType.Information;
		/// <summary>
		/// The loading placeholder marks a message not yet read, and the LogMessage getter keys on
		/// this exact text.
		/// </summary>
		private string m_LogMessage = Resources.LoadingEntry;

		/// <summary>
		/// Gets or sets the native event log entry object.
		/// </summary>
		/// <value>The native event log entry object.</value>
		[XmlIgnore]
		[Browsable(false)]
		[ComVisible(false)]
		public EventLogEntry EventLogEntry
		{
			get { return m_EventLogEntry; }
			set
			{
				// Null is ignored, so once set, the wrapped entry can be replaced but never
				// cleared.
				if (value == null) return;
				m_EventLogEntry = value;
			}
		}

		// searchable properties

		/// <summary>
		/// Gets or sets the log message.
		/// </summary>
		/// <value>The log message.</value>
		[LocalizedDescription(typeof(LogObjectAdapterWindowsEventLog), "LogMessage")]
		[ResourceDisplayName("ESTMailMessageLogMessage")]
		public string LogMessage
		{
			get
			{
				// Any real message is returned as stored, while the placeholder or an empty value
				// causes a read from the wrapped entry.
				if (!string.IsNullOrEmpty(m_LogMessage) &&
					!m_LogMessage.Equals(Resources.LoadingEntry))
					return m_LogMessage;
				// Reading Message can be slow because the text is formatted from the source's
				// message resources, so the result is cached in the field.
				if (m_EventLogEntry != null)
					m_LogMessage = m_EventLogEntry.Message;
				return m_LogMessage;
			}
			set { m_LogMessage = value; }
		}

		/// <summary>
		/// Gets or sets the log source.
		/// </summary>
		/// <value>The log source.</value>
		[Browsable(false)]
		public string LogSource
		{
			get { return EventLogEntry != null ? EventLogEntry.Source : string.Empty; }
		}

		// property filter

		/// <summary>
		/// Gets the log type.
		/// </summary>
		/// <value>The log type.</value>
		[Filterable(false)]
		[Searchable(false)]
		[ComVisible(false)]
		[TypeConverter(typeof(EventLogEntryTypeLocalizationConverter))]
		public EventLogEntryType LogType
		{
			get
			{
				// With an entry present, its type replaces the stored value, so a value given to
				// the setter is kept only while there is no entry.
				if (m_EventLogEntry != null) m_EventLogEntryType = m_EventLogEntry.EntryType;
				return m_EventLogEntryType;
			}
			set
			{
				m_EventLogEntryType = value;
			}
		}

		/// <summary>
		/// Gets or sets the instance identifier.
		/// </summary>
		/// <value>The instance identifier.</value>
		[Filterable(false)]
		[Searchable(false)]
		[ComVisible(false)]
		public long InstanceId
		{
			get
			{
				// The entry takes priority; the stored id is used only when there is no entry.
				if (m_EventLogEntry != null) return m_EventLogEntry.InstanceId;
				return m_InstanceId;
			}
			set { m_InstanceId = value; }
		}

		/// <summary>
		/// Gets or sets the log time.
		/// </summary>
		/// <value>The log time.</value>
		[Searchable(false)]
		[Filterable(false)]
		public DateTime LogTime
		{
			get
			{
				// TimeWritten is used rather than TimeGenerated, so the shown time is when the log
				// recorded the event.
				if (EventLogEntry != null)
					m_LogTime = EventLogEntry.TimeWritten;
				return m_LogTime;
			}
			set
			{
				m_LogTime = value;
			}
		}
		private long m_InstanceId;
		private DateTime m_LogTime;
	}
}
