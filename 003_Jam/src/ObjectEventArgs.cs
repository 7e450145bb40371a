/*
 * Event data holding a single untyped object, given at construction and still writable later
 * through the Value setter.
 */
using System;

namespace Jam
{
	public class ObjectEventArgs : EventArgs
	{
		#region Private fields

		private object _value;

		#endregion

		#region Construction

		public ObjectEventArgs(object pValue)
		{
			Value = pValue;
		}

		#endregion

		#region Public properties
		public object Value {
			get
			{
				return _value;
			}
			set { _value = value; }
		}

		#endregion
	}
}
