using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using Jam.Properties;

namespace Jam.Data
{
   /// <summary>
   /// Converts a string into a boolean value, ignoring the case of the string,
   /// the class also provides these conversions locally known, means according entries are in the
   /// local resources files
   /// </summary>
   [ComVisibleAttribute(false)]
   public class BooleanToStringConverter : BooleanConverter
   {
      #region Public Overrides

      public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
      {
         if (value is string stringValue)
         {
            // Any string other than the resource's true word gives false, empty text included; it
            // never throws.
            return string.Compare(stringValue, Resources.BooleanValueTrue, StringComparison.OrdinalIgnoreCase) == 0;
         }

         // Values that are not strings keep the BooleanConverter behaviour.
         return base.ConvertFrom(context, culture, value);
      }

      #endregion
   }
}
