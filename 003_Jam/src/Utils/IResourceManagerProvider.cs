using System;
using System.Resources;

namespace Jam.Utils
{
    /// <summary>
    /// Gives the ResourceManager that holds the resources of a type; null when it knows none.
    /// </summary>
    public interface IResourceManagerProvider
    {
        /// <summary>
        /// Returns null for a type without resources, so callers need their own fallback.
        /// </summary>
        ResourceManager GetResourceManager(Type pType);
    }
}
