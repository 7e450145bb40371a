/*
 * Finds a ResourceManager for a type by naming convention and tries three places in order. First
 * it looks for a class named FullName plus ".Resources.PropertyResources" in the type's assembly.
 * Next it looks for a manifest resource ending in the type name plus ".resources" in that same
 * assembly. Last it searches for that resource name across all loaded non-dynamic assemblies. The
 * first unique hit wins. Two or more hits at one stage throw InvalidOperationException, and no hit
 * anywhere logs at debug level and returns null.
 */
using System.Collections.Generic;
using System.Globalization;
using System;
using System.Linq;
using System.Resources;

using Jam.ExtensionMethods;
using Jam.Logging;

namespace Jam.Utils
{
    public class ConventionBasedResourceManagerProvider : IResourceManagerProvider
    {
        private static readonly ILog logger = LogManager.GetLogger<ConventionBasedResourceManagerProvider>();

        public virtual ResourceManager GetResourceManager(Type pType)
        {
            // For a type Shop.Order this checks for a compiled class
            // Shop.Order.Resources.PropertyResources, and an embedded resource alone does not
            // satisfy this step.
            string resourceClassName = pType.FullName + ".Resources.PropertyResources";

            if (pType.Assembly.GetType(resourceClassName) != null)
            {
                return new ResourceManager(resourceClassName, pType.Assembly);
            }

            // The leading dot added in the suffix test stops "MyOrder.resources" from matching a
            // type named Order. The comparison ignores case.
            string searchName = pType.Name + ".resources";
            List<string> manifest = pType.Assembly.GetManifestResourceNames()
                .Where(e => e.EndsWith("." + searchName, StringComparison.OrdinalIgnoreCase)).ToList();

            if (manifest.Count == 1)
            {
                // Removing the last 10 characters strips ".resources" to give the base name, so
                // "Shop.Texts.Order.resources" becomes "Shop.Texts.Order".
                return new ResourceManager(manifest[0].Remove(manifest[0].Length - 10), pType.Assembly);
            }

            if (manifest.Count > 1)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Der Resource-Name '{0}' ist innerhalb der Assembly '{1}' nicht eindeutig.", searchName, pType.Assembly.FullName));
            }

            // This list includes pType's own assembly again, which at this point is known to have
            // no match, so only other assemblies can add hits.
            List<Tuple<System.Reflection.Assembly, string>> assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(e => !e.IsDynamic)
                .SelectMany(e => e.GetManifestResourceNames()
                    .Select(f => new Tuple<System.Reflection.Assembly, string>(e, f))).ToList();

            List<Tuple<System.Reflection.Assembly, string>> matches = assemblies.Where(e => e.Item2.EndsWith("." + searchName, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 1)
            {
                return new ResourceManager(matches[0].Item2.Remove(matches[0].Item2.Length - 10), matches[0].Item1);
            }

            if (matches.Count > 1)
            {
                // The message lists the assembly name of each match, and a name repeats when one
                // assembly holds several matching resources.
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Der Resource-Name '{0}' ist nicht eindeutig. Gefundene Resource-Namen: {1}",
                    searchName, matches.Select(e => e.Item1.FullName).ToString(", ")));
            }

            logger.DebugFormat("Es konnte keine Resource-Klasse für den Typ '{0}' gefunden werden.", pType.FullName);
            return null;
        }
    }
}
