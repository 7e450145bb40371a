using System;
using System.Drawing;
using System.Reflection;
using Jam.Utils;

namespace Jam
{
    /// <summary>
    /// Display names, descriptions and icons of enum values, properties and types. The code mappings
    /// registered with <see cref="ResourceUtils.ResourceProvider.DefaultInstance"/> are asked first;
    /// when they have nothing (null, or only the name itself), the .resources files are asked
    /// through <see cref="Utils.ResourceProvider.Instance"/>.
    /// </summary>
    public static class ResourceHelperExtensions
    {
        public static string GetDisplayName(this Enum pValue)
        {
            string result = ResourceUtils.ResourceProvider.DefaultInstance.GetDisplayName(pValue);
            return result == null || result == pValue.ToString() ? Utils.ResourceProvider.Instance.GetDisplayName(pValue) : result;
        }

        public static string GetDisplayName(this PropertyInfo pPropertyInfo)
        {
            string result = ResourceUtils.ResourceProvider.DefaultInstance.GetDisplayName(pPropertyInfo);
            return result == null || result == pPropertyInfo.Name ? Utils.ResourceProvider.Instance.GetDisplayName(pPropertyInfo) : result;
        }

        public static string GetDisplayName(this Type pType)
        {
            string result = ResourceUtils.ResourceProvider.DefaultInstance.GetDisplayName(pType);
            return result == null || result == pType.Name ? Utils.ResourceProvider.Instance.GetDisplayName(pType) : result;
        }

        public static string GetDescription(this Enum pValue)
        {
            return ResourceUtils.ResourceProvider.DefaultInstance.GetDescription(pValue) ?? Utils.ResourceProvider.Instance.GetDescription(pValue);
        }

        public static string GetDescription(this PropertyInfo pPropertyInfo)
        {
            return ResourceUtils.ResourceProvider.DefaultInstance.GetDescription(pPropertyInfo) ?? Utils.ResourceProvider.Instance.GetDescription(pPropertyInfo);
        }

        public static string GetDescription(this Type pType)
        {
            return ResourceUtils.ResourceProvider.DefaultInstance.GetDescription(pType) ?? Utils.ResourceProvider.Instance.GetDescription(pType);
        }

        public static Image GetIcon(this Enum pValue, IconSize pSize)
        {
            return ResourceUtils.ResourceProvider.DefaultInstance.GetIcon(pValue, pSize) ?? Utils.ResourceProvider.Instance.GetIcon(pValue, pSize);
        }

        public static Image GetIcon(this Type pType, IconSize pSize)
        {
            return ResourceUtils.ResourceProvider.DefaultInstance.GetIcon(pType, pSize) ?? Utils.ResourceProvider.Instance.GetIcon(pType, pSize);
        }
    }
}
