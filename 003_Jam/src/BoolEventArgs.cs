/*
 * Event data holding a single bool, given at construction and still writable later through the
 * Value setter.
 */
using System;

namespace Jam
{
	public class BoolEventArgs : EventArgs
	{
		#region Private fields

		private bool _value;

		#endregion
		
		#region Construction

		public BoolEventArgs(bool pValue)
		{
			Value = pValue;
		}

		#endregion

		#region Public properties
		public bool Value {
			get
			{
				return _value;
			}
			set { _value = value; }
		}

		#endregion
	}
}
