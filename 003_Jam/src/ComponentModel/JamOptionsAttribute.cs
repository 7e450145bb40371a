/*
 * Holds display options that can be attached to a class or property: alignment, description,
 * format string, unit and visibility flags. The static helpers take any reflection provider, such
 * as a Type or PropertyInfo, and find the attribute through FindJamOptionsAttribute. When no
 * attribute is present they fall back to fixed answers: null for the text and alignment values,
 * and "shown as Always only" for visibility. Only CheckForVisibilityFlags rejects a null provider
 * with ArgumentNullException. The other helpers pass null straight to GetCustomAttributes and fail
 * there.
 */
using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace Jam.ComponentModel
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited=false, AllowMultiple=false), Obsolete("Adopt this class or it will be removed. (02.02.2016)")]
    public sealed class JamOptionsAttribute : Attribute
    {
        private HorizontalAlignment? m_Alignment;
        private string m_Description;
        private string m_Formatting;
        private string m_Unit;
        /// <summary>
        /// Starts as Always, so an attribute that sets only Description, Unit or Formatting leaves
        /// the member visible.
        /// </summary>
        private JamVisibility m_Visibility = JamVisibility.Always;

        /// <summary>
        /// Returns true only when every bit of pJamVisibility is also set in the attribute's
        /// Visibility. Other extra bits in Visibility do not matter.
        /// </summary>
        public static bool CheckForVisibilityFlags(ICustomAttributeProvider pCustomAttributeProvider, JamVisibility pJamVisibility)
        {
            if (pCustomAttributeProvider == null)
            {
                throw new ArgumentNullException("pCustomAttributeProvider");
            }
            JamOptionsAttribute attribute = FindJamOptionsAttribute(pCustomAttributeProvider);
            if (attribute != null)
            {
                return ((attribute.Visibility & pJamVisibility) == pJamVisibility);
            }
            // Without an attribute, the member is treated as having exactly Always, so only a
            // request for Always succeeds.
            return (pJamVisibility == JamVisibility.Always);
        }

        /// <summary>
        /// Returns the first JamOptionsAttribute on the provider, or null for an empty result. The
        /// attribute is not inherited and allows one instance, so at most one is expected.
        /// </summary>
        private static JamOptionsAttribute FindJamOptionsAttribute(ICustomAttributeProvider pCustomAttributeProvider)
        {
            // Passing false searches only the provider itself, matching Inherited=false on the
            // attribute.
            object[] customAttributes = pCustomAttributeProvider.GetCustomAttributes(typeof(JamOptionsAttribute), false);
            for (int i = 0; i < customAttributes.Length; i++)
            {
                JamOptionsAttribute attribute = customAttributes[i] as JamOptionsAttribute;
                if (attribute != null)
                {
                    return attribute;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null both when there is no attribute and when the attribute leaves Alignment
        /// unset, so callers cannot tell these cases apart.
        /// </summary>
        public static HorizontalAlignment? GetAlignment(ICustomAttributeProvider pCustomAttributeProvider)
        {
            JamOptionsAttribute attribute = FindJamOptionsAttribute(pCustomAttributeProvider);
            if (attribute == null)
            {
                return null;
            }
            return attribute.Alignment;
        }

        public static string GetDescription(ICustomAttributeProvider pCustomAttributeProvider)
        {
            JamOptionsAttribute attribute = FindJamOptionsAttribute(pCustomAttributeProvider);
            if (attribute != null)
            {
                return attribute.Description;
            }
            return null;
        }

        public static string GetFormatting(ICustomAttributeProvider pCustomAttributeProvider)
        {
            JamOptionsAttribute attribute = FindJamOptionsAttribute(pCustomAttributeProvider);
            if (attribute != null)
            {
                return attribute.Formatting;
            }
            return null;
        }

        public static string GetUnit(ICustomAttributeProvider pCustomAttributeProvider)
        {
            JamOptionsAttribute attribute = FindJamOptionsAttribute(pCustomAttributeProvider);
            if (attribute != null)
            {
                return attribute.Unit;
            }
            return null;
        }

        /// <summary>
        /// Does one lookup for both values. Both outs are null when the attribute is missing.
        /// </summary>
        public static void GetUnitAndFormatting(ICustomAttributeProvider pCustomAttributeProvider, out string unit, out string formatting)
        {
            JamOptionsAttribute attribute = FindJamOptionsAttribute(pCustomAttributeProvider);
            if (attribute != null)
            {
                unit = attribute.Unit;
                formatting = attribute.Formatting;
            }
            else
            {
                unit = null;
                formatting = null;
            }
        }

        /// <summary>
        /// Agrees with CheckForVisibilityFlags(provider, Always): true when no attribute exists,
        /// otherwise true when the Always bit is set.
        /// </summary>
        internal static bool IsVisibilityAlways(ICustomAttributeProvider pCustomAttributeProvider)
        {
            JamOptionsAttribute attribute = FindJamOptionsAttribute(pCustomAttributeProvider);
            if (attribute != null)
            {
                return ((attribute.Visibility & JamVisibility.Always) == JamVisibility.Always);
            }
            return true;
        }

        /// <summary>
        /// True whenever the Expert bit is set, even if other bits such as Always are set too.
        /// False when no attribute is present.
        /// </summary>
        internal static bool IsVisibilityExpertOnly(ICustomAttributeProvider pCustomAttributeProvider)
        {
            JamOptionsAttribute attribute = FindJamOptionsAttribute(pCustomAttributeProvider);
            if (attribute == null)
            {
                return false;
            }
            return ((attribute.Visibility & JamVisibility.Expert) == JamVisibility.Expert);
        }

        /// <summary>
        /// Uses exact equality with None rather than a bit test, so any set bit makes this false.
        /// </summary>
        internal static bool IsVisibilityNeverShow(ICustomAttributeProvider pCustomAttributeProvider)
        {
            JamOptionsAttribute attribute = FindJamOptionsAttribute(pCustomAttributeProvider);
            if (attribute == null)
            {
                return false;
            }
            return (attribute.Visibility == JamVisibility.None);
        }

        internal static bool IsVisibilityOnDemand(ICustomAttributeProvider pCustomAttributeProvider)
        {
            JamOptionsAttribute attribute = FindJamOptionsAttribute(pCustomAttributeProvider);
            if (attribute == null)
            {
                return false;
            }
            return ((attribute.Visibility & JamVisibility.OnDemand) == JamVisibility.OnDemand);
        }

        /// <summary>
        /// Nullable so that "not specified" stays distinct from every HorizontalAlignment value.
        /// </summary>
        public HorizontalAlignment? Alignment
        {
            get { return this.m_Alignment; }
            set { this.m_Alignment = value; }
        }

        public string Description
        {
            get { return this.m_Description; }
            set { this.m_Description = value; }
        }

        public string Formatting
        {
            get { return this.m_Formatting; }
            set { this.m_Formatting = value; }
        }

        public string Unit
        {
            get { return this.m_Unit; }
            set { this.m_Unit = value; }
        }

        public JamVisibility Visibility
        {
            get { return this.m_Visibility; }
            set { this.m_Visibility = value; }
        }
    }
}
