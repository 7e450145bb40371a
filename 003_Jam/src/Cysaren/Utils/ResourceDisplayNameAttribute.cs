/*
 * Attribute for classes, properties and fields that holds the resource key of a display name; a
 * null or empty key throws ArgumentException.
 */
using System;

namespace Jam.Utils
{
	[AttributeUsage(
		AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class ResourceDisplayNameAttribute : Attribute
	{
		private readonly string resourceName;

		public string ResourceName => resourceName;

		public ResourceDisplayNameAttribute(string pResourceName)
		{
			if (string.IsNullOrEmpty(pResourceName))
			{
				throw new
					ArgumentException("The resource value cannot be null!",
						"pResourceValue");
			}

			resourceName = pResourceName;
		}
	}
}
