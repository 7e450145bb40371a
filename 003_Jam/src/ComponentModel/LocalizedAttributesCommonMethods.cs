/*
 * Looks up localized display text through RemoteResource, keyed by the property name, and keeps
 * the incoming text when the lookup yields nothing.
 */
using System;
using Jam.Utils;

namespace Jam.ComponentModel
{
    internal static class LocalizedAttributesCommonMethods
    {
        /// <summary>
        /// Does the lookup only when the full name is empty or equal to the short name. Example:
        /// ("", "Width", T) returns the resource text from T's assembly if it is non-empty, else
        /// "". ("Total width", "Width", T) is returned as is.
        /// </summary>
        internal static string FullPropertyNameFallBackCheck(string pFullPropertyName, string pPropertyName, Type pReferencedType)
        {
            if (string.IsNullOrEmpty(pFullPropertyName) || pFullPropertyName.Equals(pPropertyName))
            {
                string mTmp = RemoteResource.Default.GetString(pReferencedType.Assembly, pPropertyName);
                if (!string.IsNullOrEmpty(mTmp))
                {
                    pFullPropertyName = mTmp;
                }
            }
            return pFullPropertyName;
        }

        /// <summary>
        /// Does the same replace-if-non-empty lookup, but without an assembly argument.
        /// </summary>
        internal static string ReferencedTypeNULLFallback(string pPropertyName)
        {
            string mTmp = RemoteResource.Default.GetString(pPropertyName);
            if (!string.IsNullOrEmpty(mTmp))
            {
                pPropertyName = mTmp;
            }
            return pPropertyName;
        }
    }
}
