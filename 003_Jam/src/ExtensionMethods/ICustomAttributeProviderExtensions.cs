/*
 * Reflection helpers, all marked obsolete, that read attributes from any ICustomAttributeProvider.
 * They either delegate to ReflectionUtils or call GetCustomAttributes directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jam.Reflection;

namespace Jam.ExtensionMethods
{
    public static class ICustomAttributeProviderExtensions
    {
        [Obsolete("Use GetCustomAttribute from framework. (15.01.2018)")]
        public static T GetAttribute<T>(this ICustomAttributeProvider pClassType) where T: Attribute
        {
            return ReflectionUtils.GetAttribute<T>(pClassType, true);
        }

        [Obsolete("Use GetCustomAttributes from framework. (15.01.2018)")]
        public static IEnumerable<T> GetAttributes<T>(this ICustomAttributeProvider pCustomAttributeProvider) where T : Attribute
        {
            // Defaults to a non-inherited lookup.
            return pCustomAttributeProvider.GetAttributes<T>(false);
        }

        [Obsolete("Use GetCustomAttributes from framework. (15.01.2018)")]
        public static IEnumerable<T> GetAttributes<T>(this ICustomAttributeProvider pCustomAttributeProvider, bool pInherited) where T : Attribute
        {
            // The null check comes before the call, so a null provider gets ArgumentNullException
            // naming the parameter.
            if (pCustomAttributeProvider == null)
            {
                throw new ArgumentNullException("pCustomAttributeProvider");
            }

            // GetCustomAttributes filtered by typeof(T) returns only T-compatible instances, so
            // the "as T" conversion yields no nulls. The result is a new list, empty when nothing
            // matches.
            List<T> ret = pCustomAttributeProvider.GetCustomAttributes(typeof(T), pInherited).ToList().ConvertAll(e => e as T);
            return ret;
        }

        [Obsolete("Use ResourceHelperExtensions.GetDisplayName method. (15.01.2018)")]
        public static string GetDisplayName(this ICustomAttributeProvider pType)
        {
            var displayNameAttribute = ReflectionUtils.GetAttribute<System.ComponentModel.DisplayNameAttribute>(pType);
            // Returns null when no DisplayNameAttribute is found.
            return displayNameAttribute != null ? displayNameAttribute.DisplayName : null;
        }
    }
}
