using System;
using System.Reflection;

namespace Jam.Utils
{
    /// <summary>
    /// Gives the resource key under which the display name, description or icon of an enum value,
    /// property or type is stored; null when it knows none.
    /// </summary>
    public interface IResourceNameProvider
    {
        /// <summary>
        /// Each method returns only the key; looking up the text or image is left to the caller.
        /// </summary>
        string GetEnumDisplayNameResourceName(Enum pEnumValue);

        string GetEnumDescriptionResourceName(Enum pEnumValue);

        /// <summary>
        /// The key depends on pSize, so each IconSize can be stored under a key of its own.
        /// </summary>
        string GetEnumIconResourceName(Enum pEnumValue, IconSize pSize);

        string GetPropertyDisplayNameResourceName(PropertyInfo pProperty);

        string GetPropertyDescriptionResourceName(PropertyInfo pProperty);

        string GetTypeDisplayNameResourceName(Type pType);

        string GetTypeDescriptionResourceName(Type pType);

        string GetTypeIconResourceName(Type pType, IconSize pSize);
    }
}
