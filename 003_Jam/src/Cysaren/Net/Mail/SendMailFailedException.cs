/*
 * Exception type for a failed mail send. It adds no state and only passes message and inner
 * exception to Exception; the Obsolete attribute makes the compiler warn at each use.
 */
using System;
using System.Runtime.Serialization;

namespace Jam.Net.Mail
{
	[Serializable]
    [Obsolete("Use new Cysaren.Net.Mail.Exceptions.MailDeliveryException instead. (14.08.19)")]
	public class SendMailFailedException : Exception
	{
		public SendMailFailedException(string pMessage, Exception pInnerException) : base(pMessage, pInnerException)
        {

        }

        public SendMailFailedException()
        {
        }

        public SendMailFailedException(string pMessage) : base(pMessage)
        {
        }

        /// <summary>
        /// Lets the formatter rebuild the exception from serialized data, which the Serializable
        /// attribute needs.
        /// </summary>
        protected SendMailFailedException(SerializationInfo pInfo, StreamingContext pContext) : base(pInfo, pContext)
        {
        }
    }
}
