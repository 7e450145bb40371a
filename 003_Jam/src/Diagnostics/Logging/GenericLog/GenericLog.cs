/*
 * Routes log messages to registered appenders. Each normal appender entry is asked whether it
 * handles the message's type, level and category. If an appender throws, the failure is reported
 * to every error-handling appender. With no error-handling appenders, the exception propagates to
 * the caller. Registration and writing share the two appender lists.
 */
using System;
using System.Collections.Generic;
using Jam.Diagnostics.Logging.GenericLog.Interfaces;
using Jam.Logging;
using Jam.Properties;

namespace Jam.Diagnostics.Logging.GenericLog
{
	using LogLevel = Jam.Logging.LogLevel;


	public class GenericLog : IGenericLog
	{

		#region Dependencies

		/// <summary>
		/// Normal appenders, tried in the order they were added.
		/// </summary>
		private readonly IList<AppenderEntry> _appenders;
		/// <summary>
		/// Receive only failures raised by normal appenders, never ordinary messages.
		/// </summary>
		private readonly IList<AppenderEntry> _errorHandlingAppenders;

		#endregion Dependencies

		#region Properties

		private static GenericLog _instance;
		/// <summary>
		/// Created lazily on first access and then reused.
		/// </summary>
		public static GenericLog DefaultInstance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GenericLog();
				}
				return _instance;
			}
		}

		#endregion //Properties

		#region ctor
		public GenericLog()
		{

			_appenders = new List<AppenderEntry>();
			_errorHandlingAppenders = new List<AppenderEntry>();

		}
		#endregion //ctor


		#region Methods

		/// <summary>
		/// Registers with Information level and an empty category, limited to the given types.
		/// </summary>
		public void AddAppender(IGenericLogAppender pAppender, params Type[] pResponsibleTypes)
		{

			AddAppender(pAppender, LogLevel.Information, String.Empty, pResponsibleTypes);

		}

		public void AddAppender(IGenericLogAppender pAppender, LogLevel pLogLevel)
		{

			AddAppender (pAppender, pLogLevel, String.Empty, new List<Type>());

		}

		public void AddAppender(IGenericLogAppender pAppender, string pCategory)
		{

			AddAppender (pAppender, LogLevel.Information, pCategory, new List<Type>());

		}

		public void AddAppender(IGenericLogAppender pAppender, LogLevel pLogLevel, String pCategory, IList<Type> pTypes)
		{

			this.AddAppenderEntry(new AppenderEntry(pAppender, pLogLevel, pCategory, pTypes));

		}

		public void AddAppender(IGenericLogAppender pAppender, LogLevel pLogLevel, string pCategory, Type pType)
		{

			// This constructor takes no type list, so the single type is added separately.
			AppenderEntry appendee = new AppenderEntry(pAppender, pLogLevel, pCategory);
			appendee.AddResponsibleTypes(new [] { pType });

			this.AddAppenderEntry(appendee);

		}

		public void AddErrorHandlingAppender(IGenericLogAppender pAppender)
		{

			// Error level is set here, but entries in this list are written to directly without an
			// IsResponsible check.
			AppenderEntry appendee = new AppenderEntry(pAppender) { LogLevel = LogLevel.Error };

			this.AddAppenderEntry(appendee, true);

		}

		/// <summary>
		/// The flag chooses which list receives the entry; by default it is a normal appender.
		/// </summary>
		public void AddAppenderEntry(AppenderEntry pEntry, bool pErrorHandlingAppender = false)
		{
			if (pErrorHandlingAppender)
			{
				_errorHandlingAppenders.Add(pEntry);
			}
			else
			{
				_appenders.Add(pEntry);
			}

		}

		public void Write<T>(LogLevel pLevel, string pMessage, ISerializableLogObjectProvider<T> pObject, Exception pException = null, string pCategory="")
		{

			foreach (var appendee in _appenders)
			{

				try
				{

					// Filtering uses the type of the object the provider yields, T.
					if (!appendee.IsResponsible(typeof(T), pLevel, pCategory))
					{ continue;}

					// The appender receives the provider's value rather than the provider itself.
					appendee.Appender.Write(pMessage, pLevel, pCategory, pException, pObject.GetSerializableObjectForLogging);

				}
				catch (Exception ex)
				{

					// One failing appender does not stop the loop while handlers exist, so later
					// appenders still get the message.
					if (_errorHandlingAppenders.Count > 0)
					{

						foreach (var handlingAppender in _errorHandlingAppenders)
						{
							// The original message gets a resource prefix and is logged at Error
							// with an empty category. The exception passed on is the appender's
							// failure, not pException.
							handlingAppender.Appender.Write(Resources.GenericLogWriteErrorwhilelogging + pMessage, LogLevel.Error, string.Empty, ex, pObject.GetSerializableObjectForLogging);
						}
					}
					else
					{
						// Rethrows with the original stack, and the remaining appenders are
						// skipped.
						throw;
					}
				}
				

			}

		}

		public void Write(LogLevel pLevel, string pMessage, Exception pException = null, string pCategory="")
		{

			foreach (var appendee in _appenders)
			{

				try
				{

					// Messages without an object are filtered as if their type were string.
					if (!appendee.IsResponsible(typeof(string), pLevel, pCategory))
					{ continue; }

					appendee.Appender.Write(pMessage, pLevel, pCategory, pException);

				}
				catch (Exception ex)
				{

					if (_errorHandlingAppenders.Count > 0)
					{
						foreach (var handlingAppender in _errorHandlingAppenders)
						{
							// An exception thrown here is not caught and leaves the loop.
							handlingAppender.Appender.Write(Resources.GenericLogWriteErrorwhilelogging + pMessage, LogLevel.Error, string.Empty, ex);
						}
					}
					else
					{
						throw;
					}

				}

			}

		}


		public void Write<T>(LogLevel pLevel, string pMessage, ISerializableLogObjectProvider<T> pObject, string pCategory)
		{

			Write(pLevel, pMessage, pObject, null, pCategory);

		}

		public void Write(LogLevel pLevel, string pMessage, string pCategory)
		{

			// The null binds to the exception parameter, so this calls the non-generic Write.
			Write(pLevel, pMessage, null, pCategory);

		}

		/// <summary>
		/// The constraint makes T resolve to object in Write, so filtering checks typeof(object),
		/// not the concrete provider type.
		/// </summary>
		public void WriteError<T>(string pMessage, T pObject, Exception pException = null, string pCategory = "") where T: ISerializableLogObjectProvider<object>
		{
			Write(LogLevel.Error, pMessage, pObject, pException, pCategory);
		}

		public void WriteError(string pMessage, Exception pException = null, string pCategory = "")
		{
			Write(LogLevel.Error, pMessage, pException, pCategory);
		}

		public void WriteDebug<T>(string pMessage, T pObject, Exception pException = null, string pCategory = "") where T: ISerializableLogObjectProvider<object>
		{
			Write(LogLevel.Debug, pMessage, pObject, pException, pCategory);
		}

		public void WriteDebug(string pMessage, Exception pException = null, string pCategory = "")
		{
			Write(LogLevel.Debug, pMessage, pException, pCategory);
		}

		#endregion Methods

	}

}
