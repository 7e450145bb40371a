/*
 * Exception for settings that could not be loaded, marked serializable and offering the usual
 * constructor set, including the one used for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Jam.Configuration
{
   /// <summary>
   /// This exception will be thrown if path settings can no be loaded properly
   /// </summary>
   [Serializable]
   public class SettingsLoadException : Exception
   {
      public SettingsLoadException()
      {
      }

      public SettingsLoadException(string pMessage)
         : base(pMessage)
      {
      }

      public SettingsLoadException(string pMessage, Exception pInnerException)
         : base(pMessage, pInnerException)
      {
      }

      /// <summary>
      /// Called when an instance is deserialized; it only restores the base Exception state.
      /// </summary>
      protected SettingsLoadException(SerializationInfo pInfo, StreamingContext pContext)
         : base(pInfo, pContext)
      {
      }

      /// <summary>
      /// The class adds no fields of its own, so serialization just passes through to the base.
      /// </summary>
      public override void GetObjectData(SerializationInfo pInfo, StreamingContext pContext)
      {
         base.GetObjectData(pInfo, pContext);
      }
   }
}
