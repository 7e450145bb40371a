using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using Jam.Properties;

namespace Jam.Diagnostics
{
	/// <summary>
	/// <see cref="EventLogEntryType"/> localizer object converter.
	/// </summary>
	public class EventLogEntryTypeLocalizationConverter : TypeConverter
	{
		// returns localized value
		/// <summary>
		/// Converts the given value object to the specified type, using the specified context and culture information.
		/// </summary>
		/// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
		/// <param name="culture">A <see cref="CultureInfo"/>. If null is passed, the current culture is assumed.</param>
		/// <param name="value">The object to convert.</param>
		/// <param name="destinationType">The type to convert the value to.</param>
		/// <returns>An object that represents the converted value.</returns>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destinationType)
		{
			// Only Information, Error and Warning get localized text; the audit types and non-enum
			// values go to the base converter.
			if (value is EventLogEntryType)
			{
				switch ((EventLogEntryType)value)
				{
					case EventLogEntryType.Information: return Resources.Information;
					case EventLogEntryType.Error: return Resources.Error;
					case EventLogEntryType.Warning: return Resources.Warning;
				}
			}
			// The base TypeConverter shows the audit types by their enum names.
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
