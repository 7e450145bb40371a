/*
 * Generic event data holding one T value; the parameterless constructor leaves ReferencedObject at
 * default(T), null for reference types, until someone sets it.
 */
using System;

namespace Jam
{
	public class EventArgs<T> : EventArgs
	{
		#region Private fields

		T _referencedObject;

		#endregion

		#region Construction

		public EventArgs()
		{
		}

		public EventArgs(T pReferencedObject)
		{
			ReferencedObject = pReferencedObject;
		}

		#endregion

        #region Public properties

		public T ReferencedObject {
			get { return _referencedObject; }
			set { _referencedObject = value; }
		}

		#endregion
	}
}
