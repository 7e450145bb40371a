/*
 * Event data holding a single int, given at construction and still writable later through the
 * Value setter.
 */
using System;

namespace Jam
{
	public class IntEventArgs : EventArgs
	{
		#region Private fields

		private int _value;

		#endregion

		#region Construction

		public IntEventArgs(int pValue)
		{
			Value = pValue;
		}

		#endregion

		#region Public properties
		public int Value {
			get
			{
				return _value;
			}
			set { _value = value; }
		}

		#endregion
	}
}
