using System;
using System.Runtime.Serialization;

namespace Jam.ServiceProcess
{
	/// <summary>
	/// Thrown when a service cannot be started, for example because its start type is Disabled.
	/// </summary>
	[Serializable]
	public class ServiceStartException : Exception
	{
		public ServiceStartException(string pMessage)
			: base(pMessage)
		{
		}

		public ServiceStartException(string pMessage, Exception pInnerException)
			: base(pMessage, pInnerException)
		{
		}

		/// <summary>
		/// Needed so the [Serializable] exception can be rebuilt after serialization.
		/// </summary>
		protected ServiceStartException(SerializationInfo pInfo, StreamingContext pContext)
			: base(pInfo, pContext)
		{
		}
	}
}
