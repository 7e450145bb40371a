using System;
using System.ComponentModel;
using System.Reflection;
using System.Globalization;

using Jam.ExtensionMethods;

namespace Jam.ComponentModel
{
	/// <summary>Adds lozalization capability to the description attribute.</summary>
	/// <remarks>The attribute takes the owner type and the name of a property and
	///		returns the localized description of that property via the
	///		<see cref="Description"/> property.
	/// </remarks>

	[AttributeUsage(AttributeTargets.All)]
	public sealed class LocalizedDescriptionAttribute : DescriptionAttribute
	{
		#region Member vars

		private readonly PropertyInfo _propertyInfo;

		#endregion

		#region Constructors

		/// <summary>Tae the property owner and name,</summary>
		public LocalizedDescriptionAttribute(Type pPropertyOwner, string pPropertyName)
		{
			// Only public properties are found; a missing one fails while the attribute is being
			// created, not on later reads.
			var oProperty = pPropertyOwner.GetProperty(pPropertyName);
			if (oProperty == null)
			{
				throw new ArgumentException(
					string.Format(CultureInfo.InvariantCulture, "{0}.{1} does not exist", pPropertyName, pPropertyOwner.FullName));
			}
			
			this._propertyInfo = oProperty;
		}
		#endregion

		#region Properties

		/// <summary>Returns the description of the property with the specified resource type and name.</summary>
		public override string Description
		{
			get
			{
				// The description is resolved on each read, so it follows the current UI culture
				// rather than being cached.
				return _propertyInfo.GetDescription();
			}
		}	// end property: Description

		#endregion

	}	// end class definition: LocalizedDescriptionAttribute
}	// end namespace Jam.ComponentModel
