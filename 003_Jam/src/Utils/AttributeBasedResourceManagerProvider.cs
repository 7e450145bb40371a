using System;
using System.Reflection;
using System.Resources;

using Jam.Logging;

namespace Jam.Utils
{
    public class AttributeBasedResourceManagerProvider : IResourceManagerProvider
    {
        private static readonly ILog logger = LogManager.GetLogger<AttributeBasedResourceManagerProvider>();

        /// <summary>
        /// Returns null when pType has no ResourceClassAttribute. In that case nothing is logged.
        /// </summary>
        public ResourceManager GetResourceManager(Type pType)
        {
            ResourceClassAttribute attribute = pType.GetCustomAttribute<ResourceClassAttribute>();

            if (attribute != null)
            {
                string resourceClassName = attribute.ResourceClass.FullName;

                if (resourceClassName != null)
                {
                    // The resource base name is the full name of the class named in the attribute,
                    // looked up in the resource class's own assembly.
                    return new ResourceManager(resourceClassName, attribute.ResourceClass.Assembly);
                }

                logger.DebugFormat("Für den Typ '{0}' konnte kein Resource-Klassen-Name ermittelt werden.", pType.FullName);
            }

            return null;
        }
    }
}
