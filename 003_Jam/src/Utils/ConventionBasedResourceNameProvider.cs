/*
 * Builds resource key names only from fixed format strings and reads nothing beyond a property's
 * name. Every call therefore returns a key, whether or not the resource exists. Enum keys use the
 * value's text and property keys use the property name. Type keys are constants shared by every
 * type, so they only stay distinct when each type's resources live in a separate file.
 */
using System;
using System.Reflection;

using Jam.ExtensionMethods;

namespace Jam.Utils
{
    public class ConventionBasedResourceNameProvider : IResourceNameProvider
    {
        #region "fields"

        private const string EnumDisplayNameResourceNameFormat = "{0}_DisplayName";
        private const string EnumDescriptionResourceNameFormat = "{0}_Description";
        /// <summary>
        /// The size goes in as its integer value. If the size's numeric value were 16, the member
        /// Open would give "Open_Icon_16x".
        /// </summary>
        private const string EnumIconResourceNameFormat = "{0}_Icon_{1}x";
        private const string PropertyDisplayNameResourceNameFormat = "Property_{0}_DisplayName";
        private const string PropertyDescriptionResourceNameFormat = "Property_{0}_Description";
        private const string TypeDisplayNameResourceName = "Type_DisplayName";
        private const string TypeDescriptionResourceName = "Type_Description";
        private const string TypeIconResourceNameFormat = "Type_Icon_{0}x";

        #endregion

        public string GetEnumDisplayNameResourceName(Enum pEnumValue)
        {
            // The enum value is placed into the format through its text, so a flags combination
            // would give a key that contains commas and spaces.
            return EnumDisplayNameResourceNameFormat.FormatStringInv(pEnumValue);
        }

        public string GetEnumDescriptionResourceName(Enum pEnumValue)
        {
            return EnumDescriptionResourceNameFormat.FormatStringInv(pEnumValue);
        }

        public string GetEnumIconResourceName(Enum pEnumValue, IconSize pSize)
        {
            return EnumIconResourceNameFormat.FormatStringInv(pEnumValue, (int)pSize);
        }

        public string GetPropertyDisplayNameResourceName(PropertyInfo pProperty)
        {
            // Only the short property name is used, so two classes with a property of the same
            // name get the same key and rely on separate resource files.
            return PropertyDisplayNameResourceNameFormat.FormatStringInv(pProperty.Name);
        }

        public string GetPropertyDescriptionResourceName(PropertyInfo pProperty)
        {
            return PropertyDescriptionResourceNameFormat.FormatStringInv(pProperty.Name);
        }

        public string GetTypeDisplayNameResourceName(Type pType)
        {
            // pType is ignored, and every type gets the same key.
            return TypeDisplayNameResourceName;
        }

        public string GetTypeDescriptionResourceName(Type pType)
        {
            return TypeDescriptionResourceName;
        }

        public string GetTypeIconResourceName(Type pType, IconSize pSize)
        {
            // Only the size varies, so all types share the same key at a given size.
            return TypeIconResourceNameFormat.FormatStringInv((int)pSize);
        }
    }
}
