/*
 * Exception with the usual constructor set, including the protected serialization constructor that
 * deserializing this Serializable type relies on.
 */
using System;
using Jam.Properties;

namespace Jam
{
	/// <summary>
	/// The exception that is thrown for testing purposes.
	/// </summary>
	[Serializable]
	public class TestException : Exception
	{
		public TestException(string pMessage) : base(pMessage) {}
		public TestException(string message, Exception e) : base(message, e) {}
		/// <summary>
		/// Without an argument the message comes from the assembly's resources instead of being
		/// left null.
		/// </summary>
		public TestException() : base(Resources.TestException_TestException_This_is_a_CYSAREN_Software_test_exception_) {}
		protected TestException(System.Runtime.Serialization.SerializationInfo pInfo, System.Runtime.Serialization.StreamingContext pContext) : base(pInfo, pContext) {}
	}
}
