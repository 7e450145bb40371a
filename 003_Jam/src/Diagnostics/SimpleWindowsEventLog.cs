using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Threading;
using Jam.ExtensionMethods;
using Jam.Utils;

namespace Jam.Diagnostics
{
	/// <summary>
	/// Provides methods for writing entries to windows event log.
	/// </summary>
	public static class SimpleWindowsEventLog
	{
		#region Fields

		///<summary>
		///Maximum size of a message written to the application log.
		///</summary>
		private const int cMaxSizeEvent = 16000;

		///<summary>
		///Windows event log used for writing entries.
		///</summary>
		private static EventLog fWindowsEventLog;

		///<summary>
		///Flag for enabling or disabling debug mode.
		///</summary>
		private static bool cfDebugMode = false;

		#endregion
		#region Properties

		///<summary>
		///Default alternative name for the log.
		///</summary>
		public static string AlternativeName
		{
			get	{   return WindowsEventLogData.AlternativeName;  }
			set	{   WindowsEventLogData.AlternativeName = value; }
		}

		///<summary>
		///Default source for log entries: the source of the event log in use, else the log name.
		///</summary>
		public static string DefaultSource
		{
			get
			{
				string vSource = WindowsEventLog != null ? WindowsEventLog.Source : null;
				return string.IsNullOrEmpty(vSource) ? Name : vSource;
			}
		}

		public static bool DebugMode
		{
			get
			{
				return cfDebugMode;
			}
			set
			{
				cfDebugMode = value;
			}
		}

		///<summary>
		///Default name for the log.
		///</summary>
		public static string Name
		{
			get	{   return WindowsEventLogData.Name;   }
			set	{   WindowsEventLogData.Name = value;  }
		}

		public static EventLog WindowsEventLog
		{
			get
			{
				if ( fWindowsEventLog == null )
					_CreateWindowsEventLog();

				return fWindowsEventLog;
			}
		}
		#endregion
		#region Public Methods

		///<summary>
		///Writes an entry to the windows application log.
		///</summary>
		///
		///<param name="pMessage">
		///Log message.
		///</param>
		///
		///<param name="pType">
		///Log entry type <see cref="T:System.Diagnostics.EventLogEntryType" />.
		///</param>
		public static void LogToWindowsApplicationLog(string pMessage, EventLogEntryType pType)
		{
			// Security, Win32 and aggregate failures are swallowed so that copying to the
			// application log never throws; other exceptions still propagate.
			try
			{
				using (EventLog vEventLog = new EventLog())
				{
					string vSourceLog = EventLog.LogNameFromSourceName(Name, Environment.MachineName);

					// When the source called Name is registered in the log called Name, entries go
					// under a separate source, Name + "_EventSource"; names compare
					// case-insensitively.
					vEventLog.Source = vSourceLog.Equals(Name, StringComparison.OrdinalIgnoreCase) ? Name + "_EventSource" : Name;

					// Messages longer than 16000 are cut to that length.
					string vMessage = pMessage.Truncate(cMaxSizeEvent);

					vEventLog.WriteEntry(vMessage, pType);
				}
			}
			catch (AggregateException vException)
			{

			}
			catch (SecurityException vException)
			{

			}
			catch (System.ComponentModel.Win32Exception vException)
			{
				// Do not throw...
			}
		}

		///<summary>
		///Writes an entry to the event log.
		///</summary>
		///
		///<param name="pMessage">
		///Log message.
		///</param>
		///
		///<param name="pType">
		///Log entry type <see cref="T:System.Diagnostics.EventLogEntryType" />.
		///</param>
		public static void Write(string pMessage, EventLogEntryType pType)
		{
			try
			{
				WindowsEventLog.WriteEntry(pMessage, pType);
			}
			catch (Exception vException)
			{
				// Write failures are swallowed unless a debugger is attached, where they are
				// rethrown.
				if (Debugger.IsAttached)
					throw;
			}

			// Errors are also copied to the application log, even when the write above failed.
			if (pType == EventLogEntryType.Error)
			{
				LogToWindowsApplicationLog(pMessage, pType);
			}
		}

		///<summary>
		///Writes an entry to the event log.
		///</summary>
		///
		///<param name="pMessage">
		///Log message.
		///</param>
		///
		///<param name="pType">
		///Log entry type <see cref="T:System.Diagnostics.EventLogEntryType" />.
		///</param>
		///
		///<param name="pIsDebugInfo">
		///Determines the type of log, if it is Debug the log depends the flag
		///<see cref="P:DebugMode">DebugMode</see> .
		///</param>
		public static void Write(string pMessage, EventLogEntryType pType, bool pIsDebugInfo)
		{
			if (pIsDebugInfo)
			{
				if (!DebugMode)
					return;

				var vBuilder = new StringBuilder();

				int vIdThread = Thread.CurrentThread.ManagedThreadId;

				// The thread id is written in lowercase hex, at least four digits, e.g. thread 10
				// gives "000a message".
				vBuilder.AppendFormat("{0} {1}", vIdThread.ToString("x4", CultureInfo.CurrentCulture), pMessage);

				Write(vBuilder.ToString(), pType);

				return;
			}

			Write(pMessage, pType);
		}
		#endregion
		#region Non-public Methods

		/// <summary>
		/// Non-admins get a fallback log with source Name and no log name, and the result is false.
		/// </summary>
		private static bool _CanWriteException()
		{
			if (Functions.IsAdmin())
				return true;
			else
			{
				fWindowsEventLog = new EventLog { Source = Name };
				return false;
			}
		}

		/// <summary>
		/// Returns the log and source to use. If source Name already exists in log Name, the result
		/// is (Name, Name); if it exists in log AlternativeName, (AlternativeName, Name). Otherwise
		/// an existing AlternativeName source is reused, and failing that, one is created.
		/// </summary>
		private static EventLogNames _CreateEventLogEntry()
		{
			// Checks if the source of the specified log name exists.
			if (EventLog.SourceExists(Name))
			{
				string    vLog      = EventLog.LogNameFromSourceName(Name, ".");

				if (vLog.Equals(Name, StringComparison.Ordinal))
					return new EventLogNames(Name, Name);

				else if (vLog.Equals(AlternativeName, StringComparison.Ordinal))
					return new EventLogNames(AlternativeName, Name);

				else if (EventLog.SourceExists(AlternativeName))
				{
					vLog = EventLog.LogNameFromSourceName(AlternativeName, ".");

					if (vLog.Equals(Name, StringComparison.Ordinal))
						return new EventLogNames(Name, AlternativeName);
					else
						return new EventLogNames(AlternativeName, AlternativeName);
				}
				else
					return new EventLogNames(_CreateAlternativeEventLog(Name, AlternativeName), AlternativeName);
			}
			else
			{
				return new EventLogNames(_CreateAlternativeEventLog(Name, Name), Name);
			}
		}

		/// <summary>
		/// If creating the source in log Name throws ArgumentException, it is retried once in
		/// AlternativeName and that log name is returned. Any other failure propagates.
		/// </summary>
		private static string _CreateAlternativeEventLog(string pLogName, string pSource)
		{
			string vResult = pLogName;
			var    vEventLog =  new EventSourceCreationData(pSource, pLogName);
			try
			{
				EventLog.CreateEventSource(vEventLog);
			}
			catch ( ArgumentException )
			{
				if (pLogName.Equals(Name, StringComparison.Ordinal))
				{
					vEventLog = new EventSourceCreationData(pSource, AlternativeName);
					EventLog.CreateEventSource(vEventLog);
					vResult = AlternativeName;
				}
				else
					throw;
			}
			return vResult;
		}

		private static EventLog _CreateEventLog(string pEventLogName)
		{
			// Checked before construction so that size and overflow settings apply only to a log
			// that did not exist yet.
			var vLogExists = EventLog.Exists(pEventLogName);

			var vResult = new EventLog(pEventLogName);

			if (vLogExists == false)
			{
				try
				{
					vResult.MaximumKilobytes = 100480;
					// A SecurityException leaves the log's default settings in place.
					vResult.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 3);
				}
				catch (SecurityException vException)
				{

				}
			}

			return vResult;
		}

		/// <summary>
		/// Synchronized locks on the type, so concurrent creations run one at a time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private static void _CreateWindowsEventLog()
		{
			try
			{
				if (string.IsNullOrEmpty(Name))
					throw new InvalidArgumentException("Error WindowsEventLog.Name can not be Null or Empty!" + new StackTrace());

				// Get the event log entry creation data.
				EventLogNames vEventLogData = _CreateEventLogEntry();

				// Afterwards, logs below 50240 KB are raised to 100480 KB.
				fWindowsEventLog = _CreateEventLog(vEventLogData.LogName);

				// Sets the source for writing entries.
				fWindowsEventLog.Source = vEventLogData.SourceName;

				// Ensures a minimum maximum size for the log.
				if ( fWindowsEventLog.MaximumKilobytes < 50240 )
					fWindowsEventLog.MaximumKilobytes = 100480;
			}
			catch (SecurityException)
			{
				// For admins the exception is swallowed; otherwise it is rethrown after the
				// fallback log is set.
				if (_CanWriteException() == false)
					throw;
			}
		}
		#endregion
		#region Internal Structs

		///<summary>
		///This struct provides information about the name of the log to create and
		///the source to write log entries.
		///</summary>
		internal struct EventLogNames
		{
			#region Constructors

			///<summary>
			///Initializes a new instance of the
			///<see cref = "EventLogNames"></see>
			///struct.
			///</summary>
			///<param name="pLogName">
			///Name of the log to create.
			///</param>
			///<param name="pLogSource">
			///Name of the source to write log entries.
			///</param>
			public EventLogNames(string pLogName, string pLogSource)
			{
				LogName = pLogName;
				SourceName = pLogSource;
			}
			#endregion
			#region Fields

			///<summary>
			///Name of the log to create.
			///</summary>
			public string LogName;

			///<summary>
			///Name of the source to write log entries.
			///</summary>
			public string SourceName;
			#endregion
		} //EventLogNames
		#endregion
	} //SimpleWindowsEventLog
} //Jam.Diagnostics
