/*
 * Carries an item's property change out of a collection: the item that raised PropertyChanged and
 * that event's original arguments, both still settable after construction.
 */
namespace Jam.Observables
{
	using System;
	using System.ComponentModel;

	public class ItemChangedEventArgs : EventArgs
	{
		private object sender;
		private PropertyChangedEventArgs propertyChangedEventArgs;

		public object Sender
		{
			get { return sender; }
			set { sender = value; }
		}

		public PropertyChangedEventArgs PropertyChangedEventArgs
		{
			get { return propertyChangedEventArgs; }
			set { propertyChangedEventArgs = value; }
		}

		public ItemChangedEventArgs(object pSender, PropertyChangedEventArgs pEventArgs)
		{
			Sender = pSender;
			PropertyChangedEventArgs = pEventArgs;
		}
	}
}
