/*
 * ArgumentException subtype whose constructors forward to the base ones, except the object
 * overload, which passes its argument with a null message on to another constructor of this
 * partial class.
 */
using System;
using System.Runtime.Serialization;

namespace Jam
{
	[Serializable]
	public partial class InvalidArgumentException : ArgumentException
	{
		public InvalidArgumentException(object pInvalidParameter) : this(pInvalidParameter, (string)null) {}
		public InvalidArgumentException(string pMessage) : base(pMessage) {}
		public InvalidArgumentException() { }
		public InvalidArgumentException(string message, Exception e) : base(message, e) { }
		protected InvalidArgumentException(SerializationInfo pInfo, StreamingContext pContext) : base(pInfo, pContext) { }
	}
}
