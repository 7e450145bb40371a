/*
 * Event data carrying one string message, fixed at construction: the field is readonly and Message
 * has no setter.
 */
using System;

namespace Jam
{
	public class StringEventArgs : EventArgs
	{
		#region Private fields

		private readonly string _message;

		#endregion

		#region Construction

		public StringEventArgs(string pMessage)
		{
			_message = pMessage;
		}

		#endregion

		#region Public properties

		public string Message {
			get { return _message; }
		}

		#endregion
	}
}
