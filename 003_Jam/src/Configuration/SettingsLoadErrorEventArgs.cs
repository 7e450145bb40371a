/*
 * Holds the name of a settings file that could not be loaded, plus a Behavior that event handlers
 * may change; it starts as ThrowException.
 */
using System;

namespace Jam.Configuration
{
   public class SettingsLoadErrorEventArgs : EventArgs
   {
      private string _mFileName;
      private SettingsLoadErrorBehavior _mBehavior;

      public string FileName
      {
      get { return _mFileName; }
      // The setter is private, so the file name is fixed once the constructor sets it.
      private set { _mFileName = value; }
      }

      public SettingsLoadErrorBehavior Behavior
      {
         get { return _mBehavior; }
         set { _mBehavior = value; }
      }

      public SettingsLoadErrorEventArgs(string pFileName)
      {
         FileName = pFileName;
         Behavior = SettingsLoadErrorBehavior.ThrowException;
      }
   }
}
