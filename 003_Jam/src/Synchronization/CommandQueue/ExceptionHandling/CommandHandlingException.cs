/*
 * An exception for a failure raised while a queued command runs, with the command's name kept
 * alongside the message and the inner exception.
 */
using System;

namespace Jam.Synchronization.CommandQueue.ExceptionHandling
{
	[Serializable]
	public class CommandHandlingException : Exception
	{
		public CommandHandlingException()
		{
		}

		public CommandHandlingException(string pMessage) : base(pMessage)
		{
		}

		public CommandHandlingException(string pMessage, Exception pException) : base(pMessage, pException)
		{
		}

		/// <summary>
		/// Both strings are in the same order as in the three-argument overload: the command name
		/// comes first, then the message.
		/// </summary>
		public CommandHandlingException(string pCommandName, string pMessage) : base(pMessage)
		{
			_myCommandName = pCommandName;
		}

		public CommandHandlingException(string pCommandName, string pMessage, Exception pInnerException) : base(pMessage, pInnerException)
		{
			_myCommandName = pCommandName;
		}

		#region Serialisierung

		protected CommandHandlingException(System.Runtime.Serialization.SerializationInfo pSerializationInfo, System.Runtime.Serialization.StreamingContext pStreamingContext) : base( pSerializationInfo, pStreamingContext)
		{
		}

		/// <summary>
		/// Only the base exception's data is written here. The command name is not stored.
		/// </summary>
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo pInfo, System.Runtime.Serialization.StreamingContext pContext)
		{
			base.GetObjectData(pInfo, pContext);
		}

		#endregion

		/// <summary>
		/// Set only by the two constructors that take a command name. Every other constructor,
		/// including the serialization one, leaves it null.
		/// </summary>
		private readonly string _myCommandName;

		public string CommandName
		{
			get
			{
				return _myCommandName;
			}
		}
	}
}
