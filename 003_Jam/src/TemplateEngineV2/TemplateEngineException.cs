/*
 * A serializable exception type that adds no state of its own and hands every constructor argument
 * straight to Exception.
 */
using System;

namespace Jam.TemplateEngineV2
{
    [Serializable]
    public class TemplateEngineException : Exception
    {
        public TemplateEngineException() : base()
        {
        }

        public TemplateEngineException(String pMessage) : base(pMessage)
        {
        }

        public TemplateEngineException(String pMessage, Exception pInnerException) : base(pMessage, pInnerException)
        {
        }

        /// <summary>
        /// Deserialization constructor that rebuilds the exception from stored data when a
        /// serializer recreates this Serializable type.
        /// </summary>
        protected TemplateEngineException(System.Runtime.Serialization.SerializationInfo pInfo, System.Runtime.Serialization.StreamingContext pContext) : base(pInfo, pContext)
        {
        }

        /// <summary>
        /// Only calls the base, so serialized data holds just what Exception itself saves.
        /// </summary>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo pInfo, System.Runtime.Serialization.StreamingContext pContext)
        {
            base.GetObjectData(pInfo, pContext);
        }
    }
}
