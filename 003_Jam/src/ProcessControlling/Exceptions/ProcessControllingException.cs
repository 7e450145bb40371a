/*
 * An exception type deriving from Exception that adds no members; each constructor only forwards a
 * message, an inner exception or serialization data to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Jam.ProcessControlling.Exceptions
{
    [Serializable]
    public class ProcessControllingException : Exception
    {
        public ProcessControllingException() { }

        public ProcessControllingException(string pMessage)
            : base(pMessage) { }

        public ProcessControllingException(string pMessage, Exception pInnerException)
            : base(pMessage, pInnerException) { }

        /// <summary>
        /// Lets the runtime rebuild this [Serializable] exception from SerializationInfo during
        /// deserialization.
        /// </summary>
        protected ProcessControllingException(SerializationInfo pInfo, StreamingContext pContext)
            : base(pInfo, pContext) { }
    }
}
