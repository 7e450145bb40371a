/*
 * Looks up localized descriptions, display names and icons for enum values, properties and types
 * from .NET resource files, and caches every answer. Each public method checks its argument and
 * then asks a per-key cache, whose factory goes through GetDescription or the Image overload of
 * GetResourceValue into the generic GetResourceValue. That method picks a ResourceManager through
 * the manager providers, asks the name providers for a resource key, and reads the value with the
 * current UI culture. Failures are logged and turn into null, which display-name methods then
 * replace with a plain name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Jam.Utils
{
    /// <summary>
    /// A single shared instance comes from Instance, because the constructor is private; every
    /// cache lives on that instance and lasts for the life of the process.
    /// </summary>
    public class ResourceProvider : IResourceProvider
    {
        private static readonly Jam.Logging.ILog Log = Jam.Logging.LogManager.GetLogger(typeof(ResourceProvider));

        /// <summary>
        /// Lazy creates the instance on first access to Instance and, by default, only once even if
        /// several threads ask at the same time.
        /// </summary>
        private static readonly Lazy<ResourceProvider> _instance = new(() => new ResourceProvider());
        /// <summary>
        /// Maps a type to the ResourceManager chosen for it. A null result is stored too, so a type
        /// with no manager is not offered to the providers again.
        /// </summary>
        private readonly ConcurrentDictionary<Type, ResourceManager> EnmResourceManagerCache = new();

        private readonly ConcurrentDictionary<Type, string> EnmTypeDescriptionsCache = new();

        private readonly ConcurrentDictionary<Type, string> EnmTypeDisplayNamesCache = new();

        /// <summary>
        /// Tuple keys compare by their items, so one enum type asked for at two sizes gives two
        /// separate entries.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<Type, IconSize>, Image> EnmTypeIconsCache = new();

        private readonly ConcurrentDictionary<PropertyInfo, string> PropertyDescriptionsCache = new();

        private readonly ConcurrentDictionary<PropertyInfo, string> PropertyDisplayNamesCache = new();
        /// <summary>
        /// Boxed enum keys compare by enum type and value, so enum members that share a value
        /// within one type share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<Enum, string> ValueDescriptionsCache = new();

        private readonly ConcurrentDictionary<Enum, string> ValueDisplayNamesCache = new();

        private readonly ConcurrentDictionary<Tuple<Enum, IconSize>, Image> ValueIconsCache = new();

        /// <summary>
        /// The order decides the result: GetResourceManager takes the first non-null manager, so
        /// the attribute-based provider is asked before the convention-based one.
        /// </summary>
        private readonly IList<IResourceManagerProvider> EnmResourceManagerProviders = new List<IResourceManagerProvider>
        {
            new AttributeBasedResourceManagerProvider(),
            new ConventionBasedResourceManagerProvider(),
        };

        /// <summary>
        /// The order decides the key: GetResourceName takes the first non-null name, so the
        /// attribute-based name is used before the convention-based one.
        /// </summary>
        private readonly IList<IResourceNameProvider> EnmResourceNameProviders = new List<IResourceNameProvider>
        {
            new AttributeBasedResourceNameProvider(),
            new ConventionBasedResourceNameProvider(),
        };

        private ResourceProvider()
        {
        }

        public IList<IResourceManagerProvider> ResourceManagerProviders => EnmResourceManagerProviders;

        public IList<IResourceNameProvider> ResourceNameProviders => EnmResourceNameProviders;

        public static ResourceProvider Instance => _instance.Value;

        public string GetDescription(Enum pValue)
        {
            if (pValue is null) throw new ArgumentNullException(nameof(pValue));

            // Returns null when no description resource exists, and that null is cached. Strings
            // are read in CurrentUICulture on the first call, and the cache has no culture in its
            // key, so a later change of culture does not change an answer already cached.
            return ValueDescriptionsCache.GetOrAdd(pValue, (e) => GetDescription(e.GetType(),
                                                                                 (p) => p.GetEnumDescriptionResourceName(e),
                                                                                 false));
        }

        public string GetDescription(PropertyInfo pPropertyInfo)
        {
            if (pPropertyInfo is null) throw new ArgumentNullException(nameof(pPropertyInfo));

            return PropertyDescriptionsCache.GetOrAdd(pPropertyInfo,
                                                      (e) =>
                                                      {
                                                          // The property is first looked up on the type it was
                                                          // obtained from, with warnings suppressed because a
                                                          // miss there is expected for inherited members. If
                                                          // that gives null, the declaring type is tried with
                                                          // warnings on. For Derived.P declared on Base,
                                                          // Derived's resources are read first, then Base's.
                                                          var lDescription = GetDescription(e.ReflectedType,
                                                                                            (p) =>
                                                                                                p.GetPropertyDescriptionResourceName(e),
                                                                                            true);
                                                          if (lDescription == null)
                                                              lDescription = GetDescription(e.DeclaringType,
                                                                                            (p) =>
                                                                                                p.GetPropertyDescriptionResourceName(e),
                                                                                            false);
                                                          return lDescription;
                                                      });
        }

        public string GetDescription(Type pType)
        {
            if (pType is null) throw new ArgumentNullException(nameof(pType));

            return EnmTypeDescriptionsCache.GetOrAdd(pType,
                                                     (e) => GetDescription(e,
                                                                           (p) => p.GetTypeDescriptionResourceName(e),
                                                                           false));
        }

        public string GetDisplayName(Enum pValue)
        {
            if (pValue is null) throw new ArgumentNullException(nameof(pValue));

            // Falls back to the enum's ToString when no resource is found, so an undefined numeric
            // value such as (MyEnum)7 shows as "7".
            return ValueDisplayNamesCache.GetOrAdd(pValue, (e) => GetDescription(pValue.GetType(),
                                                                                 (p) => p.GetEnumDisplayNameResourceName(pValue),
                                                                                 false) ?? e.ToString());
        }

        public string GetDisplayName(PropertyInfo pPropertyInfo)
        {
            if (pPropertyInfo is null) throw new ArgumentNullException(nameof(pPropertyInfo));

            return PropertyDisplayNamesCache.GetOrAdd(pPropertyInfo,
                                                      (e) =>
                                                      {
                                                          var lDescription = GetDescription(e.ReflectedType,
                                                                                            (p) =>
                                                                                                p.GetPropertyDisplayNameResourceName(e),
                                                                                            true);

                                                          if (lDescription == null)
                                                              lDescription = GetDescription(e.DeclaringType,
                                                                                            (p) =>
                                                                                                p.GetPropertyDisplayNameResourceName(e),
                                                                                            false);
                                                          // Falls back to the property name, so this never
                                                          // returns null.
                                                          return lDescription ?? e.Name;
                                                      });
        }

        public string GetDisplayName(Type pType)
        {
            if (pType is null) throw new ArgumentNullException(nameof(pType));
            return EnmTypeDisplayNamesCache.GetOrAdd(pType,
                                                     (e) =>
                                                     {
                                                         var lDescription = GetDescription(e, (p) => p.GetTypeDisplayNameResourceName(e), false);
                                                         // Falls back to the type's simple name, without
                                                         // namespace or generic arguments, when no
                                                         // display-name resource exists.
                                                         return lDescription ?? pType.Name;
                                                     });
        }

        public Image GetIcon(Enum pValue, IconSize pSize)
        {
            if (pValue is null) throw new ArgumentNullException(nameof(pValue));

            // The cache key pairs the value with the size, so each size is looked up once.
            var lKey = Tuple.Create(pValue, pSize);

            // A missing or non-bitmap icon gives null, which is cached and not looked up again.
            return ValueIconsCache.GetOrAdd(lKey, k => GetResourceValue(p => p.GetEnumIconResourceName(k.Item1, k.Item2),
                                                                        k.Item1.GetType()));
        }

        public Image GetIcon(Type pType, IconSize pSize)
        {
            if (pType is null) throw new ArgumentNullException(nameof(pType));

            var lKey = Tuple.Create(pType, pSize);

            return EnmTypeIconsCache.GetOrAdd(lKey, k => GetResourceValue(p => p.GetTypeIconResourceName(k.Item1, k.Item2),
                                                                          k.Item1));
        }

        private ResourceManager GetResourceManager(Type pType)
        {
            // GetOrAdd may run this factory more than once when threads race, but only one result
            // is kept. An exception thrown by a provider leaves no entry, so the next call asks
            // the providers again.
            return EnmResourceManagerCache.GetOrAdd(pType,
                                                    pT => ResourceManagerProviders.Select(p => p.GetResourceManager(pT))
                                                                                  .FirstOrDefault(e => e != null));
        }

        private string GetResourceName(Func<IResourceNameProvider, string> pNameProvider)
        {
            // Unlike managers, names are not cached here; each call runs the name providers until
            // one returns a non-null key.
            return ResourceNameProviders.Select(pNameProvider)
                                        .FirstOrDefault(e => e != null);
        }

        /// <summary>
        /// Shared lookup behind every public method: find a manager, then a key, then read the
        /// value. Each step that fails logs a warning and returns null rather than throwing.
        /// </summary>
        private T GetResourceValue<T>(Func<IResourceNameProvider, string> pNameProvider, Func<ResourceManager, string, T> pValueProvider, Type type, bool pSuppressWarnings = false) where T : class
        {
            T lResult;
            ResourceManager rm;
            try
            {
                // A provider that tries to load a missing satellite assembly may throw
                // FileNotFoundException; it is logged and treated like having no manager.
                rm = GetResourceManager(type);
            }
            catch (FileNotFoundException ex)
            {
                Log.Warn(string.Format(CultureInfo.InvariantCulture, "No satellite assembly found for: {0}", type.FullName), ex);
                return default(T);
            }

            if (rm == null)
            {
                Log.WarnFormat("No satellite assembly found for: {0}", type.FullName);
                return default(T);
            }

            // Asking for the key after the manager means a type with no manager never reaches the
            // name providers.
            var lResourceName = GetResourceName(pNameProvider);
            if (lResourceName == null)
            {
                Log.WarnFormat("No resource name returned by the resource name provider, aborting GetResourceValue...");
                return default(T);
            }

            try
            {
                var lRes = pValueProvider(rm, lResourceName);
                // Only the "value is null" warning can be suppressed; warnings about a missing
                // manager, name or manifest resource are always logged.
                if (lRes == null)
                    if (!pSuppressWarnings)
                        Log.WarnFormat("No value returned for resource name {0}, from resource manager {1}.", lResourceName, rm.BaseName);
                lResult = lRes;
            }
            catch (MissingManifestResourceException)
            {
                Log.WarnFormat("No value found for resource name {0}, from resource manager {1}.", lResourceName, rm.BaseName);
                return default(T);
            }

            return lResult;
        }

        private Image GetResourceValue(Func<IResourceNameProvider, string> pNameProvider, Type pType)
        {
            // The `as Bitmap` cast means an object of any other type under the key counts as
            // missing.
            return GetResourceValue(pNameProvider, (rm, key) => rm.GetObject(key, CultureInfo.CurrentUICulture) as Bitmap, pType);
        }

        private string GetDescription(Type pType, Func<IResourceNameProvider, string> pNameProvider, bool pSuppressWarnings = false)
        {
            // Strings are read with CurrentUICulture, so ResourceManager picks the matching
            // satellite resources and falls back to neutral ones as usual.
            return GetResourceValue(pNameProvider, (rm, key) => rm.GetString(key, CultureInfo.CurrentUICulture), pType, pSuppressWarnings);
        }
    }
}
