using System;
using System.Drawing;
using System.Reflection;
using Jam.Reflection;

namespace Jam.TemplateEngine
{
    /// <summary>
    /// This attribute can be used on TemplateEngineSource property,
    /// to set icon for specific toolbar item.
    /// If attribute is not defined, the generic "insert variable" icon will be shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TemplateEngineToolStripIconAttribute : Attribute
    {
        /// <summary>
        /// Create attribute with specified icon resource name
        /// </summary>
        /// <param name="iconResourceName">Resource name, that contains a bitmap of icon</param>
        public TemplateEngineToolStripIconAttribute(string iconResourceName)
        {
            m_IconResourceName = iconResourceName;
        }
        
        /// <summary>
        /// Create attribute with specified visibility of icon
        /// </summary>
        /// <param name="visible">Determinate, if icon will be visible in toolbar</param>
        public TemplateEngineToolStripIconAttribute(bool visible)
        {
            // The visibility-only form keeps the default icon name, so IconResource still has a
            // resource name to load.
            m_IconResourceName = DefaultIconResource;
            m_Visible = visible;
        }

        /// <summary>
        /// The icon, that will be shown on toolbar
        /// </summary>
        public Bitmap IconResource => Utils.RemoteResource.Default.GetImage(IconResourceName);

        /// <summary>
        /// The name of resource for icon included in this attribute
        /// </summary>
        public string IconResourceName => m_IconResourceName;

        /// <summary>
        /// Determinate, if icon should be visible in toolbar
        /// </summary>
        public bool Visible => m_Visible;

        /// <summary>
        /// Find TemplateEngineToolStripIconAttribute attribute
        /// </summary>
        /// <param name="pCustomAttributeProvider">Custom Attribute provider, where attribute will be find</param>
        /// <returns>TemplateEngineToolStripIconAttribute attribute, or null if no atribute was found</returns>
        public static TemplateEngineToolStripIconAttribute FindTemplateEngineToolStripIcon(
            ICustomAttributeProvider pCustomAttributeProvider)
        {
            return ReflectionUtils.GetAttribute<TemplateEngineToolStripIconAttribute>(pCustomAttributeProvider);
        }

        /// <summary>
        /// Get Toolstrip Icon Resource Name from specified property or method
        /// </summary>
        /// <param name="pCustomAttributeProvider">Member of type, that contains method or property with
        ///                                         TemplateEngineToolStripIconAttribute attribute</param>
        /// <returns>If property or method is decorated with TemplateEngineToolStripIconAttribute,
        /// returns icons specified in this attribute.
        /// Otherwise returns default icon resource.
        /// </returns>
        public static Bitmap GetIconResourceName(ICustomAttributeProvider pCustomAttributeProvider)
        {
            TemplateEngineToolStripIconAttribute attribute = FindTemplateEngineToolStripIcon(pCustomAttributeProvider);
            
            // Members without the attribute fall back to the default icon resource.
            return attribute == null ? Utils.RemoteResource.Default.GetImage(DefaultIconResource) : attribute.IconResource;
        }


        /// <summary>
        /// Determinate, if icon should be visible in toolbar
        /// </summary>
        /// <param name="pCustomAttributeProvider">Member of type, that contains method or property
        ///                                         with TemplateEngineToolStripIconAttribute attribute</param>
        /// <returns>If property or method is decorated with TemplateEngineToolStripIconAttribute,
        /// returns Visible value specified in this attribute.
        /// Otherwise returns true.
        /// </returns>
        public static bool IsVisible(ICustomAttributeProvider pCustomAttributeProvider)
        {
            TemplateEngineToolStripIconAttribute attribute = FindTemplateEngineToolStripIcon(pCustomAttributeProvider);
            // Unmarked members are treated as visible.
            return attribute == null || attribute.Visible;
        }

        private readonly string m_IconResourceName = DefaultIconResource;
        private readonly bool m_Visible = true;
        /// <summary>
        /// This name is shared by unmarked members and by the bool constructor.
        /// </summary>
        private const string DefaultIconResource = "insert16";
    }
}
