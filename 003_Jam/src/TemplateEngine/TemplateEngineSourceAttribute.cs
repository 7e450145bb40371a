using System;
using System.Drawing;
using System.Reflection;
using Jam.Reflection;

namespace Jam.TemplateEngine
{
    /// <summary>
    /// Attribute for Variables, that have to be shown in Template Engine
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TemplateEngineSourceAttribute : Attribute
    {
        /// <summary>
        /// Can to used on Property
        /// </summary>
        /// <returns>New attribute</returns>
        public TemplateEngineSourceAttribute()
        {
        }

        /// <summary>
        /// Can to used on Property with specified Variable Name
        /// </summary>
        /// <param name="variableName">Name of Variable, that will be used instead of property name</param>
        /// <returns>New attribute</returns>
        public TemplateEngineSourceAttribute(string variableName)
        {
            // Group name and icon resource stay null here, so GroupName and GroupIcon both return
            // null.
            m_VariableName = variableName;
        }

        /// <summary>
        /// Can to used on Property with specified Variable Name and Group Name
        /// </summary>
        /// <param name="variableName">Name of Variable, that will be used instead of property name</param>
        /// <param name="groupName">Group Name, under which variable will be shown in Template Engine.
        /// It can be Localized by ResourceMapping class</param>
        /// <returns>New attribute</returns>
        public TemplateEngineSourceAttribute(string variableName, string groupName)
        {
            m_VariableName = variableName;
            m_GroupName = groupName;
        }

        /// <summary>
        /// This overload sets Browsable explicitly. Constructors that take no browsable argument
        /// keep the field initializer's true.
        /// </summary>
        public TemplateEngineSourceAttribute(string pVariableName, string pGroupName, bool pBrowsable) : this(pVariableName, pGroupName)
        {
            m_Browsable = pBrowsable;
        }
        
        /// <summary>
        /// Can to used on Property with specified Variable Name and Group Name and Group Icon Resource
        /// </summary>
        /// <param name="variableName">Name of Variable, that will be used instead of property name</param>
        /// <param name="groupName">Group Name, under which variable will be shown in Template Engine.
        /// It can be Localized by ResourceMapping class</param>
        /// <param name="groupIconResource">Group Icon Resource, that will be show in front of gruop caption.
        /// It should be a name of resource.
        /// </param>
        /// <returns>New attribute</returns>
        public TemplateEngineSourceAttribute(string variableName, string groupName, string groupIconResource)
        {
            m_VariableName = variableName;
            m_GroupName = groupName;
            m_GroupIconResource = groupIconResource;
        }

        /// <summary>
        /// Can to used on Property in external class
        /// </summary>
        /// <param name="pPropertyOwner">A Type of external class, that are owner of property decorated with this attribute</param>
        /// <param name="pVariableName">Name of Variable, that will be used instead of property name</param>
        /// <param name="pBrowsable">Determinate, if property should be shown in ProperttyGrid dialog</param>
        /// <returns>New attribute</returns>
        public TemplateEngineSourceAttribute(Type pPropertyOwner, string pVariableName, bool pBrowsable = true)
        {
            m_VariableName = pVariableName;
            m_Browsable = pBrowsable;
        }

        /// <summary>
        /// Can to used on Property in external class
        /// </summary>
        /// <param name="pPropertyOwner">A Type of external class, that are owner of property decorated with this attribute</param>
        /// <param name="variableName">Name of Variable, that will be used instead of property name</param>
        /// <param name="groupName">Group Name, under which variable will be shown in Template Engine.
        /// It can be Localized by ResourceMapping class</param>
        /// <returns>New attribute</returns>
        public TemplateEngineSourceAttribute(Type pPropertyOwner, string variableName, string groupName)
        {
            m_VariableName = variableName;
            m_GroupName = groupName;
        }

        /// <summary>
        /// Flag that determinate, if Property will be shown in PropertyGrid dialog
        /// </summary>
        public bool Browsable => m_Browsable;
        
        /// <summary>
        /// Get Display Name for this Property
        /// Spaces in variable name are replaced with _ character and the resource is searched for converted variable name.
        /// If a resource is found and it differs from converted variable name, it is returned.
        /// Otherwise variable name is returned.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string resultDisplayName;

                string variableName = VariableName;

                if (!string.IsNullOrEmpty(variableName))
                {
                    // The assignment inside the call keeps the underscored key for the comparison
                    // below. For example, "Current Date" is looked up as "Current_Date".
                    string displayNameResource =
                        Utils.RemoteResource.Default.GetString(resultDisplayName = variableName.Replace(' ', '_'));

                    // An empty lookup, or one that only echoes the key, means there is no
                    // translation. In that case the original name with its spaces is shown, not
                    // the underscored key.
                    if (string.IsNullOrEmpty(displayNameResource) ||
                        displayNameResource.Equals(resultDisplayName, StringComparison.Ordinal))
                    {
                        resultDisplayName = variableName;
                    }
                    else
                    {
                        resultDisplayName = displayNameResource;
                    }
                }
                else
                {
                    // A null or empty variable name is passed through unchanged.
                    resultDisplayName = variableName;
                }

                return resultDisplayName;
            }
        }

        /// <summary>
        /// Icon for Property Group, or null if is not specified
        /// </summary>
        public Bitmap GroupIcon => GroupIconResource == null
            ? (Bitmap) null
            : Utils.RemoteResource.Default.GetImage(GroupIconResource);

        /// <summary>
        /// Group icon resource name. This resource name is using for ToolStripItem icons in UI
        /// </summary>
        public string GroupIconResource
        {
            get => m_GroupIconResource;
            set => m_GroupIconResource = value;
        }

        /// <summary>
        /// The Group Name of this Property
        /// Spaces in Group Name are replaced with _ and the resource is searched for replaced Group Name.
        /// If a resource is found and it differs from replaced Group Name, it is returned.
        /// Otherwise the original Group Name is returned.
        /// </summary>
        public string GroupName
        {
            get
            {
                string groupName;

                if (!string.IsNullOrEmpty(m_GroupName))
                {
                    string replacedGroupName;
                    // The lookup rule matches DisplayName: the key is the group name with spaces
                    // replaced by underscores.
                    string resultGroupDisplayName =
                        Utils.RemoteResource.Default.GetString(
                            replacedGroupName = m_GroupName.Replace(' ', '_'));
                    if (!string.IsNullOrEmpty(resultGroupDisplayName))
                    {
                        // A result equal to the underscored key counts as untranslated, so the
                        // name with its spaces is returned.
                        if (resultGroupDisplayName.Equals(replacedGroupName, StringComparison.Ordinal))
                        {
                            groupName = m_GroupName;
                        }
                        else
                        {
                            groupName = resultGroupDisplayName;
                        }
                    }
                    else
                    {
                        groupName = m_GroupName;
                    }
                }
                else
                {
                    // A null or empty group name is returned as is.
                    groupName = m_GroupName;
                }

                return groupName;
            }
        }

        /// <summary>
        /// The name of variable, that will be used in Template Engine
        /// </summary>
        public string VariableName => m_VariableName;

        /// <summary>
        /// Find TemplateEngineSourceAttribute
        /// </summary>
        /// <param name="customAttributeProvider">Custom attribute provider, on which attribute will be find</param>
        /// <returns>Attribute, or null if not found</returns>
        public static TemplateEngineSourceAttribute FindTemplateEngineSourceAttribute(
            ICustomAttributeProvider customAttributeProvider)
        {
            // Returns null when the member carries no such attribute.
            return ReflectionUtils.GetAttribute<TemplateEngineSourceAttribute>(customAttributeProvider);
        }

        private readonly string m_VariableName;
        private readonly string m_GroupName;
        private string m_GroupIconResource;
        /// <summary>
        /// The initializer makes true the default for every constructor that does not pass a
        /// browsable flag.
        /// </summary>
        private readonly bool m_Browsable = true;

    }
}
