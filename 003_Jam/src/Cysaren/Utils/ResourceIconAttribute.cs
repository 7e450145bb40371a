/*
 * Attribute for classes, properties and fields with three optional resource names, one for each
 * icon size in its property name. They are set as named arguments and are not checked.
 */
using System;

namespace Jam.Utils
{
	[AttributeUsage(
		AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class ResourceIconAttribute : Attribute
	{
		private string resourceName16X16;

		private string resourceName32X32;

		private string resourceName48X48;

		public string ResourceName16X16
		{
			get => resourceName16X16;
			set => resourceName16X16 = value;
		}

		public string ResourceName32X32
		{
			get => resourceName32X32;
			set => resourceName32X32 = value;
		}

		public string ResourceName48X48
		{
			get => resourceName48X48;
			set => resourceName48X48 = value;
		}
	}
}
