using System;

namespace Jam.Diagnostics
{
	/// <summary>
	/// Filterable property descriptor. This class cannot be inherited.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class FilterableAttribute : SearchableAttribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FilterableAttribute"/> class.
		/// </summary>
		/// <param name="enabled">if set to <c>true</c> [enabled].</param>
		public FilterableAttribute(bool enabled) : base(enabled) { }
	}
}
