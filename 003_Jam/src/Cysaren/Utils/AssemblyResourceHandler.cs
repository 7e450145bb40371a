using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;

namespace Jam.Utils
{
	/// <summary>
	/// The resource managers of one assembly, one per embedded ".resources" file, and the one that
	/// answered RemoteResource's last lookup.
	/// </summary>
	internal sealed class AssemblyResourceHandler
	{
		private const string ResourcesExtension = ".resources";

		private readonly IList<ResourceManager> resourceManager = new List<ResourceManager>();

		public AssemblyResourceHandler(Assembly pAssembly)
		{
			// Managers are added in the order the manifest lists the resource names.
			foreach (string name in pAssembly.GetManifestResourceNames())
			{
				// "A.B.Foo.resources" is read by a manager with the base name "A.B.Foo".
				if (name.EndsWith(ResourcesExtension, StringComparison.OrdinalIgnoreCase))
				{
					resourceManager.Add(new ResourceManager(name.Substring(0, name.Length - ResourcesExtension.Length), pAssembly));
				}
			}
		}

		/// <summary>
		/// This is the list itself, not a copy, so changes by callers affect this handler.
		/// </summary>
		public IList<ResourceManager> ResourceManager => resourceManager;

		/// <summary>
		/// Null until a caller sets it.
		/// </summary>
		public ResourceManager LastUsedResourceManager { get; set; }
	}
}
