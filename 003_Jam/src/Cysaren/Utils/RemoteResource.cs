/*
 * Looks up localized strings and bitmaps from the resource managers of one or more assemblies,
 * with a shared Default instance. Each assembly gets an AssemblyResourceHandler in
 * resourceHandlers, created on first use by GetResourceManagers or up front by AddResourceSource.
 * Lookups try that handler's last successful manager first, then all of its managers. The type and
 * enum helpers build keys from type names and pass them to GetString or GetObjectFromResource.
 * Handlers on the RemoteAssembly event can supply an assembly that replaces the caller's in the
 * type-name lookups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

namespace Jam.Utils
{
	public sealed class RemoteResource : Component
	{
		public RemoteResource()
		{
		}
		/// <summary>
		/// Created once with the class; instances built with the constructor keep their own
		/// separate caches.
		/// </summary>
		public static RemoteResource Default => defaultInstance;

		[DefaultValue("Jam.Properties.Resources")]
		public string StringResourceBasename
		{
			get => stringResourceBasename;
			// Clearing drops every registered assembly with its cached manager. Lookups
			// re-register assemblies as they are asked for, but ones added only through
			// AddResourceSource stay gone until added again.
			set
			{
				stringResourceBasename = value;
				resourceHandlers.Clear();
			}
		}

		public event EventHandler<RemoteAssemblyEventArgs> RemoteAssembly;

		/// <summary>
		/// Raises RemoteAssembly only if it has subscribers and stores the assembly they set, which
		/// is null if none set it. It then detaches all handlers, so later calls return the stored
		/// value until new handlers subscribe.
		/// </summary>
		private Assembly GetRemoteAssembly()
		{
			EventHandler<RemoteAssemblyEventArgs> eventHandler = RemoteAssembly;
			if (eventHandler != null)
			{
				RemoteAssemblyEventArgs remoteAssemblyEventArgs = new RemoteAssemblyEventArgs();
				eventHandler(this, remoteAssemblyEventArgs);
				remoteAssembly = remoteAssemblyEventArgs.RemoteAssembly;
				RemoteAssembly = null;
			}
			return remoteAssembly;
		}

		/// <summary>
		/// Synchronized locks on this instance, so concurrent registrations of one assembly create
		/// a single handler; registering an assembly again does nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddResourceSource(Assembly pAssembly)
		{
			if (!resourceHandlers.ContainsKey(pAssembly))
			{
				AssemblyResourceHandler value = new AssemblyResourceHandler(pAssembly);
				resourceHandlers.Add(pAssembly, value);
			}
		}

		public string GetEnumTranslation(Type pEnumType, string pEnumElementName)
		{
			return GetEnumTranslation(pEnumType.Assembly, pEnumType.Name, pEnumElementName);
		}

		/// <summary>
		/// Type name and element are joined with no separator, so Color and Red look up ColorRed. A
		/// null assembly is replaced by the remote one. The search tries that assembly's managers,
		/// then every registered assembly through GetString, and finally returns the element name
		/// unchanged.
		/// </summary>
		public string GetEnumTranslation(Assembly pAssembly, string pEnumTypename,
			string pEnumElementName)
		{
			Assembly assembly = pAssembly;
			if (pAssembly == null)
			{
				assembly = GetRemoteAssembly();
			}

			string result;
			using (IEnumerator<ResourceManager> enumerator = GetResourceManagers(assembly).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ResourceManager current = enumerator.Current;
					try
					{
						result = current.GetString(pEnumTypename + pEnumElementName,
							CultureInfo.CurrentUICulture);
						if (!string.IsNullOrEmpty(result))
						{
							return result;
						}
					}
					catch (MissingManifestResourceException)
					{
						// A manager whose resources are missing ends the search at once, skipping
						// the remaining managers and the GetString fallback.
						return pEnumElementName;
					}
				}
			}

			result = GetString(pEnumTypename + pEnumElementName);
			if (!string.IsNullOrEmpty(result))
			{
				return result;
			}

			return pEnumElementName;
		}

		/// <summary>
		/// Uses the enum's simple Name against each registered assembly. Because GetEnumTranslation
		/// falls back to the element name, the first assembly's answer wins whenever that name is
		/// non-empty.
		/// </summary>
		public string GetEnumTranslationFromAssemby(Type pEnumType, string pEnumElementName)
		{
			using (Dictionary<Assembly, AssemblyResourceHandler>.Enumerator enumerator =
			       resourceHandlers.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<Assembly, AssemblyResourceHandler> current = enumerator.Current;
					string enumTranslation =
						GetEnumTranslation(current.Key, pEnumType.Name, pEnumElementName);
					if (!string.IsNullOrEmpty(enumTranslation))
					{
						return enumTranslation;
					}
				}
			}

			return pEnumElementName;
		}

		/// <summary>
		/// If no registered assembly holds a Bitmap under the key, only the first manager of the
		/// executing assembly is asked; the result is null when the object there is missing or not
		/// a Bitmap.
		/// </summary>
		public Bitmap GetImage(string pResourceValue)
		{
			Bitmap image;
			using (Dictionary<Assembly, AssemblyResourceHandler>.KeyCollection.Enumerator
			       enumerator = resourceHandlers.Keys.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Assembly current = enumerator.Current;
					image = GetImage(current, pResourceValue);
					if (image != null)
					{
						return image;
					}
				}
			}

			using (IEnumerator<ResourceManager> enumerator =
			       GetResourceManagers(Assembly.GetExecutingAssembly()).GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					ResourceManager current = enumerator.Current;
					return current.GetObject(pResourceValue, CultureInfo.CurrentUICulture)
						as Bitmap;
				}
			}

			return null;
		}

		public Bitmap GetImage(Assembly pAssembly, string pResourceValue)
		{
			return GetObjectFromResource<Bitmap>(pAssembly, pResourceValue);
		}

		/// <summary>
		/// Only string and Bitmap are accepted. Each branch asks LastUsedResourceManager first,
		/// then scans every manager and remembers the one that answered. That cache is one field
		/// per assembly shared by both types, so a bitmap hit also moves where the next string
		/// lookup starts. A miss returns null.
		/// </summary>
		public T GetObjectFromResource<T>(Assembly pAssembly, string pResourceValue) where T : class
		{
			if (typeof(T) == typeof(string))
			{
				if (resourceHandlers.ContainsKey(pAssembly))
				{
					ResourceManager lastUsedResourceManager = resourceHandlers[pAssembly].LastUsedResourceManager;
					if (lastUsedResourceManager != null)
					{
						T cachedText = (T) Convert.ChangeType(
							resourceHandlers[pAssembly].LastUsedResourceManager.GetString(pResourceValue,
								CultureInfo.CurrentUICulture), typeof(T),
							CultureInfo.CurrentCulture);
						// Null or empty text counts as a miss and falls through to the full scan.
						if (!string.IsNullOrEmpty(cachedText as string))
						{
							return cachedText;
						}
					}
				}

				using (IEnumerator<ResourceManager> enumerator = GetResourceManagers(pAssembly).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ResourceManager current = enumerator.Current;
						T text = (T) Convert.ChangeType(
							current.GetString(pResourceValue, CultureInfo.CurrentUICulture),
							typeof(T), CultureInfo.CurrentCulture);
						if (!string.IsNullOrEmpty(text as string))
						{
							resourceHandlers[pAssembly].LastUsedResourceManager = current;
							return text;
						}
					}
				}

				return default(T);
			}

			if (typeof(T) == typeof(Bitmap))
			{
				if (resourceHandlers.ContainsKey(pAssembly))
				{
					if (resourceHandlers[pAssembly].LastUsedResourceManager != null)
					{
						T cachedImage = resourceHandlers[pAssembly].LastUsedResourceManager.GetObject(pResourceValue,
								CultureInfo.CurrentUICulture) as T;
						// The as cast gives null for objects of other types, so those fall through
						// as well.
						if (cachedImage is Bitmap)
						{
							return cachedImage;
						}
					}
				}

				using (IEnumerator<ResourceManager> enumerator =
				       GetResourceManagers(pAssembly).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ResourceManager current = enumerator.Current;
						T image = current.GetObject(pResourceValue, CultureInfo.CurrentUICulture) as T;
						if (image is Bitmap)
						{
							resourceHandlers[pAssembly].LastUsedResourceManager = current;
							return image;
						}
					}
				}

				return default(T);
			}

			throw new InvalidArgumentException("The generic T must be either a string or a bitmap");
		}

		/// <summary>
		/// Registers the executing assembly when nothing is registered. The loop therefore runs at
		/// least once, so a miss returns the last assembly's null rather than pResourceString.
		/// </summary>
		public string GetString(string pResourceString)
		{
			if (resourceHandlers.Keys.Count == 0)
			{
				AddResourceSource(Assembly.GetExecutingAssembly());
			}

			string text = pResourceString;
			using (Dictionary<Assembly, AssemblyResourceHandler>.KeyCollection.Enumerator enumerator =
			       resourceHandlers.Keys.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Assembly current = enumerator.Current;
					text = GetString(current, pResourceString);
					if (!string.IsNullOrEmpty(text))
					{
						return text;
					}
				}
			}

			return text;
		}

		public string GetString(Assembly pAssembly, string pResourceString)
		{
			return GetObjectFromResource<string>(pAssembly, pResourceString);
		}

		/// <summary>
		/// Dots in the full name become underscores: type Jam.Model.Item with property Name gives
		/// Jam_Model_Item_Name_Description.
		/// </summary>
		public string GetTypeFullPropertyDescription(Type pType, string pPropertyName)
		{
			if (pType == null)
			{
				throw new ArgumentNullException("pType");
			}

			if (pPropertyName == null)
			{
				throw new ArgumentNullException("pPropertyName");
			}

			return GetResourceValue(pType.Assembly,
				pType.FullName.Replace('.', '_') + "_" + pPropertyName + "_Description");
		}

		public string GetTypeFullPropertyDisplayname(Type pType, string pPropertyName)
		{
			if (pType == null)
			{
				throw new ArgumentNullException("pType");
			}

			if (pPropertyName == null)
			{
				throw new ArgumentNullException("pPropertyName");
			}

			return GetResourceValue(pType.Assembly, pType.FullName.Replace('.', '_') + "_" + pPropertyName);
		}

		public string GetTypeFullnameDescription(Type pType)
		{
			if (pType == null)
			{
				throw new ArgumentNullException("pType");
			}

			return GetTypeFullnameDescription(pType.Assembly, pType.FullName);
		}

		public string GetTypeFullnameDescription(Assembly pAssembly, string pTypeFullName)
		{
			if (pTypeFullName == null)
			{
				throw new ArgumentNullException("pTypeFullName");
			}

			return GetResourceValue(pAssembly, pTypeFullName.Replace('.', '_') + "_Description");
		}

		public string GetTypeFullnameTranslation(Type pType)
		{
			if (pType == null)
			{
				throw new ArgumentNullException("pType");
			}

			return GetTypeFullnameTranslation(pType.Assembly, pType.FullName);
		}

		/// <summary>
		/// Dots become underscores, so Jam.Model.Item looks up Jam_Model_Item; a miss returns
		/// "Unknown type Jam.Model.Item!".
		/// </summary>
		public string GetTypeFullnameTranslation(Assembly pAssembly, string pTypeFullName)
		{
			// The first call may raise the event and detach its handlers; the second returns the
			// stored assembly without raising it again.
			if (GetRemoteAssembly() != null)
			{
				pAssembly = GetRemoteAssembly();
			}

			if (pAssembly == null)
			{
				throw new ArgumentNullException("pAssembly");
			}

			if (pTypeFullName == null)
			{
				throw new ArgumentNullException("pTypeFullName");
			}

			string @string = GetString(pAssembly, pTypeFullName.Replace('.', '_'));
			if (@string != null)
			{
				return @string;
			}

			return "Unknown type " + pTypeFullName + "!";
		}

		private IList<ResourceManager> GetResourceManagers(Assembly pAssembly)
		{
			if (!resourceHandlers.ContainsKey(pAssembly))
			{
				AddResourceSource(pAssembly);
			}

			return resourceHandlers[pAssembly].ResourceManager;
		}

		/// <summary>
		/// The remote assembly, when set, wins over pAssembly, and a miss becomes an empty string
		/// instead of null.
		/// </summary>
		private string GetResourceValue(Assembly pAssembly, string pSubKey)
		{
			if (pSubKey == null)
			{
				throw new ArgumentNullException("pSubKey");
			}

			if (GetRemoteAssembly() != null)
			{
				pAssembly = GetRemoteAssembly();
			}

			string @string = GetString(pAssembly, pSubKey);
			if (@string != null)
			{
				return @string;
			}

			return string.Empty;
		}

		/// <summary>
		/// The dictionary's enumeration order decides which assembly wins in the lookups that span
		/// all assemblies.
		/// </summary>
		private readonly Dictionary<Assembly, AssemblyResourceHandler> resourceHandlers =
			new Dictionary<Assembly, AssemblyResourceHandler>();

		private string stringResourceBasename = "Jam.Properties.Resources";

		private Assembly remoteAssembly;

		private const string DefaultResourceBasename = "Jam.Properties.Resources";

		private static readonly RemoteResource defaultInstance = new RemoteResource();

		public class RemoteAssemblyEventArgs : EventArgs
		{
			private Assembly remoteAssembly;

			public Assembly RemoteAssembly
			{
				get => remoteAssembly;
				set => remoteAssembly = value;
			}

			public RemoteAssemblyEventArgs()
			{
			}
		}
	}
}
