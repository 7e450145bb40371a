using System;
using System.ComponentModel;

namespace Jam.Diagnostics
{
	/// <summary>
	/// Marks a property as Searchable.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class SearchableAttribute : Attribute
	{
		/// <summary>
		/// Enabled defaults to true, but every constructor sets it, so the default matters only for
		/// DefaultValue.
		/// </summary>
		private readonly bool enabled = true;
		/// <summary>
		/// Gets a value indicating whether this <see cref="SearchableAttribute"/> is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		[DefaultValue(true)]
		public bool Enabled
		{
			get { return enabled; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchableAttribute"/> class.
		/// </summary>
		/// <param name="pEnabled">if set to <c>true</c> [p enabled].</param>
		public SearchableAttribute(bool pEnabled)
		{
			// Because FilterableAttribute derives from this class, a reflection search for
			// SearchableAttribute also finds Filterable markings.
			enabled = pEnabled;
		}
	}
}
