namespace Jam
{
	public partial class InvalidArgumentException
	{
		/// <summary>
		/// Keeps the invalid value so that a handler can read it; the message says what is wrong with it.
		/// </summary>
		public InvalidArgumentException(object pInvalidParameter, string pMessage) : base(pMessage)
		{
			// Stored as given; null is allowed.
			InvalidParameter = pInvalidParameter;
		}

		/// <summary>
		/// The value that was found invalid (not serialised).
		/// </summary>
		public object InvalidParameter { get; }
	}
}
