using System;
using System.Drawing;
using System.Reflection;

namespace Jam.Utils
{
    /// <summary>
    /// Gives display names, descriptions and icons of enum values, properties and types.
    /// </summary>
    public interface IResourceProvider
    {
        /// <summary>
        /// The Enum overloads take the boxed value, so one method serves every enum type.
        /// </summary>
        string GetDescription(Enum pValue);

        string GetDescription(PropertyInfo pPropertyInfo);

        string GetDescription(Type pType);

        string GetDisplayName(Enum pValue);

        string GetDisplayName(PropertyInfo pPropertyInfo);

        string GetDisplayName(Type pType);

        /// <summary>
        /// Icons exist only for enum values and types, per IconSize; properties have none.
        /// </summary>
        Image GetIcon(Enum pValue, IconSize pSize);

        Image GetIcon(Type pType, IconSize pSize);
    }
}
