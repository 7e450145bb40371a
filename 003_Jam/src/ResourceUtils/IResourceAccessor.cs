using Jam.Utils;
using System.Collections.Generic;
using System.Drawing;

namespace Jam.ResourceUtils
{
    /// <summary>
    /// Generic interface for accessing resources of types and type members.
    /// </summary>
    public interface IResourceAccessor
    {
        /// <summary>
        /// Display name and description shown for the type or member. Icons are keyed by IconSize,
        /// so each size holds one image.
        /// </summary>
        string DisplayName { get; }
        string Description { get; }

        /// <summary>
        /// Returns a collection of all available resources of type <see cref="IconSize"/>.
        /// </summary>
        IReadOnlyDictionary<IconSize, Image> Icons { get; }
    }
}
