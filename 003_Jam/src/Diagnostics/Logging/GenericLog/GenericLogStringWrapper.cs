/*
 * Wraps a plain string so it can be passed to the generic log, where both the logged object and
 * ToString are the wrapped message.
 */
using Jam.Diagnostics.Logging.GenericLog.Interfaces;

namespace Jam.Diagnostics.Logging.GenericLog
{
	public class GenericLogStringWrapper : ISerializableLogObjectProvider<string>
	{
		private string _message;
		public string Message { get { return _message; } set { _message = value; } }
		public string GetSerializableObjectForLogging { get { return Message; } }
		public GenericLogStringWrapper(string pMessage)
		{
			Message = pMessage;
		}
		public override string ToString()
		{
			return Message;
		}
	}
}
