/*
 * Event data naming which property to sort by and in which direction.
 */
using System;
using System.ComponentModel;

namespace Jam
{
	public class SortEventArgs : EventArgs
	{
		#region Private fields

		private ListSortDirection _direction;
		/// <summary>
		/// Fixed at construction; unlike Direction it has no setter, so a handler may flip the
		/// order but not the sorted property.
		/// </summary>
		private readonly PropertyDescriptor _property;

		#endregion

		#region Construction

		public SortEventArgs(PropertyDescriptor pProperty, ListSortDirection pDirection)
		{
			_property = pProperty;
			Direction = pDirection;
		}

		#endregion

		#region Public properties

		public ListSortDirection Direction {
			get { return _direction; }
			set { _direction = value; }
		}

		public PropertyDescriptor PropertyToSort {
			get { return _property; }
		}

		#endregion
	}
}
