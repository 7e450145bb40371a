/*
 * Type converter that keeps multiline text on one line: converting from a string passes it to
 * StringUtils.Replace to swap each placeholder character for Environment.NewLine, and converting
 * to a string does the reverse swap. Other inputs go to the base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Jam.Data
{
   /// <summary>
   /// this class converts back and forth string values with a placeholder for a new line into multiline string
   /// </summary>
   public class MultilineStringConverter : TypeConverter
   {
      #region Private Constants

      /// <summary>
      /// Text that already contains this character will gain line breaks when read back.
      /// </summary>
      private const string LINE_BREAK_PLACEHOLDER = "◦";

      #endregion Private Constants

      #region Public Overrides

      public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
      {
         if (value is string stringValue)
         {
            return Utils.StringUtils.Replace(stringValue, LINE_BREAK_PLACEHOLDER, Environment.NewLine);
         }

         return base.ConvertFrom(context, culture, value);
      }

      public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
      {
         // Only string targets with string values are handled here; anything else, including a
         // null value, goes to the base converter.
         if (destinationType == typeof(string))
         {
            if (value is string stringValue)
            {
               return Utils.StringUtils.Replace(stringValue, Environment.NewLine, LINE_BREAK_PLACEHOLDER);
            }
         }

         return base.ConvertTo(context, culture, value, destinationType);
      }

      #endregion Public Overrides
   }
}
