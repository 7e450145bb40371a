/*
 * Resolves a display string for a type and property name held in two read-only fields. With a
 * referenced type, it tries ResourceHelperExtensions first, then a remote resource, then the
 * bracketed property name if the type has that property. Without a type, PropertyName is passed to
 * GetUseResource as the key.
 */
using System;
using System.Reflection;
using Jam.Utils;

namespace Jam.ComponentModel
{
    /// <summary>
    /// Obsolete: Belongs to LocalizedDisplayName attribute which itself is obsolete. (15.01.2018)
    /// </summary>
    [Obsolete("Belongs to LocalizedDisplayName attribute which itself is obsolete. (15.01.2018)")]
    public class LocalizedStringData
    {
        readonly Type _referencedType = null;
        readonly string _propertyName = null;

        public LocalizedStringData(Type referencedType, string pPropertyName)
        {
            this._referencedType = referencedType;
            this._propertyName = pPropertyName;
        }

        public string PropertyName
        { 
            get { return _propertyName; } 
        }

        public Type ReferencedType 
        { 
            get { return _referencedType; } 
        }

        public string GetLocalizedString()
        {
            return GetLocalizedString(null);
        }

        public string GetLocalizedString(RemoteResource pRemoteResource)
        {
            // A null argument falls back to RemoteResource.Default, so the parameterless overload
            // always has a remote source to try.
            pRemoteResource = pRemoteResource ?? RemoteResource.Default;
            if (ReferencedType != null)
            {
                var pType = ReferencedType;
                var outputString = ResourceHelperExtensions.GetTypeFullPropertyDisplayname(string.Empty, PropertyName, ReferencedType);
                if (string.IsNullOrEmpty(outputString))
                {
                    outputString = pRemoteResource.GetTypeFullPropertyDisplayname(pType, PropertyName);
                }
                // The "[Name]" placeholder is used only when the property exists on the type. For
                // example, PropertyName "Age" with no resource entry gives "[Age]". A missing
                // property keeps whatever empty or null value the lookups returned.
                if (pType.GetProperty(PropertyName) != null)
                {
                    if (string.IsNullOrEmpty(outputString))
                    {
                        outputString = "[" + this.PropertyName + "]";
                    }
                }
                return outputString;
            }
            else
            {
                // Without a referenced type, PropertyName is the whole lookup input for the
                // resource.
                return ResourceHelperExtensions.GetUseResource(PropertyName);
            }
        }
    }
}
