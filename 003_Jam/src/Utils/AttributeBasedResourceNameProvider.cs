/*
 * Reads resource key names from attributes placed on enum members, properties and types, and
 * returns null whenever the relevant attribute is absent, so a caller can tell "no key declared"
 * apart from a real key. Enum lookups go through the field that carries the member's name, while
 * property and type lookups read the attribute directly from the reflected member. The icon
 * methods pick one of three per-size names from a single attribute, and any other size also gives
 * null.
 */
using System;
using System.Reflection;

namespace Jam.Utils
{
    /// <summary>
    /// The class keeps no state, so one instance can serve any number of lookups.
    /// </summary>
    public class AttributeBasedResourceNameProvider : IResourceNameProvider
    {
        public string GetEnumDisplayNameResourceName(Enum pEnumValue)
        {
            // GetField by ToString needs a value that matches exactly one named member. Combined
            // flags or undefined numbers produce a name with no member, which gives null here.
            ResourceDisplayNameAttribute attribute = pEnumValue.GetType().GetField(pEnumValue.ToString())?.GetCustomAttribute<ResourceDisplayNameAttribute>();

            if (attribute == null)
            {
                return null;
            }

            return attribute.ResourceName;
        }

        public string GetEnumDescriptionResourceName(Enum pEnumValue)
        {
            // Same lookup rule as the display name: an enum value with no named member gives null.
            ResourceDescriptionAttribute attribute = pEnumValue.GetType().GetField(pEnumValue.ToString())?.GetCustomAttribute<ResourceDescriptionAttribute>();

            if (attribute == null)
            {
                return null;
            }

            return attribute.ResourceName;
        }

        public string GetEnumIconResourceName(Enum pEnumValue, IconSize pSize)
        {
            // This uses the same name-based field lookup, so combined flags or undefined values
            // give null before the size is considered.
            ResourceIconAttribute attribute = pEnumValue.GetType().GetField(pEnumValue.ToString())?.GetCustomAttribute<ResourceIconAttribute>();

            if (attribute == null)
            {
                return null;
            }

            // The size chooses among three properties of the same attribute. For example, X32
            // returns ResourceName32X32, even when that property holds null.
            switch (pSize)
            {
                case IconSize.X16:
                    return attribute.ResourceName16X16;

                case IconSize.X32:
                    return attribute.ResourceName32X32;

                case IconSize.X48:
                    return attribute.ResourceName48X48;
            }

            // This is reached for any IconSize value outside the three handled cases, such as a
            // number cast to the enum that has no named member.
            return null;
        }

        public string GetPropertyDisplayNameResourceName(PropertyInfo pProperty)
        {
            // GetCustomAttribute with a single attribute type throws AmbiguousMatchException if
            // more than one matching attribute is found on the property.
            ResourceDisplayNameAttribute attribute = pProperty.GetCustomAttribute<ResourceDisplayNameAttribute>();

            if (attribute == null)
            {
                return null;
            }

            return attribute.ResourceName;
        }

        public string GetPropertyDescriptionResourceName(PropertyInfo pProperty)
        {
            ResourceDescriptionAttribute attribute = pProperty.GetCustomAttribute<ResourceDescriptionAttribute>();

            if (attribute == null)
            {
                return null;
            }

            return attribute.ResourceName;
        }

        public string GetTypeDisplayNameResourceName(Type pType)
        {
            ResourceDisplayNameAttribute attribute = pType.GetCustomAttribute<ResourceDisplayNameAttribute>();

            if (attribute == null)
            {
                return null;
            }

            return attribute.ResourceName;
        }

        public string GetTypeDescriptionResourceName(Type pType)
        {
            ResourceDescriptionAttribute attribute = pType.GetCustomAttribute<ResourceDescriptionAttribute>();

            if (attribute == null)
            {
                return null;
            }

            return attribute.ResourceName;
        }

        public string GetTypeIconResourceName(Type pType, IconSize pSize)
        {
            ResourceIconAttribute attribute = pType.GetCustomAttribute<ResourceIconAttribute>();

            if (attribute == null)
            {
                return null;
            }

            // The size mapping is the same as in the enum icon lookup, with null for sizes other
            // than X16, X32 and X48.
            switch (pSize)
            {
                case IconSize.X16:
                    return attribute.ResourceName16X16;

                case IconSize.X32:
                    return attribute.ResourceName32X32;

                case IconSize.X48:
                    return attribute.ResourceName48X48;
            }

            return null;
        }
    }
}
