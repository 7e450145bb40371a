/*
 * Attribute for classes and enums that holds a resource Type, is not inherited, and rejects a null
 * type.
 */
using System;

namespace Jam.Utils
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum, Inherited = false)]
	public sealed class ResourceClassAttribute : Attribute
	{
		private readonly Type resourceClass;

		public Type ResourceClass => resourceClass;

		public ResourceClassAttribute(Type pResourceClass)
		{
			Type type = pResourceClass;
			if (pResourceClass == null)
			{
				throw new ArgumentNullException("ResourceClass");
			}

			resourceClass = type;
		}
	}
}
