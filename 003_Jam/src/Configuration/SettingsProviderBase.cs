/*
 * Base for settings providers that defaults ApplicationName to the Windows Forms product name and
 * reports the concrete type's full name as the provider name.
 */
using System.Configuration;
using System.Windows.Forms;

namespace Jam.Configuration
{
   public abstract class SettingsProviderBase : SettingsProvider
   {
      #region Overrides

      public override string ApplicationName
      {
         get { return _mApplicationName; }
         set { _mApplicationName = value; }
      }

      public override string Name
      {
         get { return GetType().FullName; }
      }

      #endregion Overrides
      #region Members

      private string _mApplicationName = Application.ProductName;

      #endregion Members
   }
}
