using System.Reflection;

namespace Jam.ExtensionMethods
{
    public static class PropertyInfoExtensions
    {
        /// <summary>
        /// Gets the base definition of a property for virtual (Overridable) property.
        /// </summary>
        /// <param name="pPropertyInfo"></param>
        /// <returns>Returns the base definition if the property is virtual (Overridable), null otherwise.</returns>
        public static PropertyInfo GetBaseDefinition(this PropertyInfo pPropertyInfo)
        {
            if (pPropertyInfo.IsOverridden())
            {
                return pPropertyInfo.GetGetMethod().GetBaseDefinition().DeclaringType.GetProperty(pPropertyInfo.Name);
            }

            return null;
        }

        /// <summary>
        /// Checks if the given property is defined as virtual (Overridable).
        /// </summary>
        /// <param name="pPropertyInfo"></param>
        /// <returns>true if the property is defined as virtual</returns>
        public static bool IsOverridden(this PropertyInfo pPropertyInfo)
        {
            return pPropertyInfo.GetGetMethod() != pPropertyInfo.GetGetMethod().GetBaseDefinition();
        }
    }
}
