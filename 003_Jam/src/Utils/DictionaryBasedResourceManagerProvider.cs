/*
 * Holds an explicit registry that maps types to ResourceManager instances. Callers fill it through
 * Register before any lookup. GetResourceManager then answers only for types registered exactly,
 * and for any other type it logs at debug level and returns null. The generic overloads and the
 * type-based overload all pass through Register(Type, ResourceManager), which refuses a second
 * registration for the same type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

using Jam.ExtensionMethods;
using Jam.Logging;

namespace Jam.Utils
{
    public class DictionaryBasedResourceManagerProvider : IResourceManagerProvider
    {
        #region "fields"

        /// <summary>
        /// The dictionary is keyed by exact Type, so a derived type does not find the manager
        /// registered for its base type.
        /// </summary>
        private readonly IDictionary<Type, ResourceManager> dictionary = new Dictionary<Type, ResourceManager>();
        private static readonly ILog logger = LogManager.GetLogger<DictionaryBasedResourceManagerProvider>();

        #endregion

        #region "public methods"

        public ResourceManager GetResourceManager(Type pType)
        {
            ResourceManager resourceManager = this.dictionary.GetOrDefault(pType);
            // A type registered with a null manager is treated here the same as a type that was
            // never registered.
            if (resourceManager != null)
            {
                return resourceManager;
            }

            logger.DebugFormat("Es konnte keine Resource-Klasse für den Typ '{0}' gefunden werden.", pType.FullName);
            return null;
        }

        public void Register<TType, TResourceFile>()
        {
            this.Register(typeof(TType), typeof(TResourceFile));
        }

        public void Register<TType>(ResourceManager pResourceManager)
        {
            this.Register(typeof(TType), pResourceManager);
        }

        public void Register(Type pType, ResourceManager pResourceManager)
        {
            // A repeated registration throws here instead of replacing the earlier manager, so the
            // first registration for a type always stays in effect.
            if (this.dictionary.ContainsKey(pType))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    "Für den Typen '{0}' wurde bereits eine Ressource-Datei registriert.", pType.FullName));
            }

            this.dictionary.Add(pType, pResourceManager);
        }

        public void Register(Type pType, Type pResourceFile)
        {
            // TResourceFile's full name becomes the base name and its assembly the resource
            // source, the same rule the attribute-based provider applies to its resource class.
            this.Register(pType, new ResourceManager(pResourceFile.FullName, pResourceFile.Assembly));
        }

        #endregion
    }
}
