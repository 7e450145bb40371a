using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Xml.Serialization;
using Jam.Observables;
using Jam.Properties;

namespace Jam.TemplateEngine
{
    /// <summary>
    /// Class encapsulates user text templates, that can be used in Template Engine.
    /// </summary>
    [Serializable]
    public class UserTextTemplate : ObservableObject
    {
        /// <summary>
        /// Initialize new Instance
        /// </summary>
        public UserTextTemplate()
        {
            // The name is set through the field, not the property, so the list's duplicate check
            // does not run in the constructor.
            m_VariableName = GetUniqueVarName();
        }

        /// <summary>
        /// The text content of User Text Template
        /// </summary>
        public string Content
        {
            get => m_Content;
            set
            {
                m_Content = value;
                OnPropertyChanged(() => Content);
            }
        }

        /// <summary>
        /// A description of User Template text
        /// </summary>
        public string Description
        {
            get => m_Description;
            set
            {
                m_Description = value;
                OnPropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// A display name shown on UI and on the list of User Text Templates.
        /// </summary>
        public string DisplayName
        {
            get => m_DisplayName;
            set
            {
                m_DisplayName = value;
                OnPropertyChanged(() => DisplayName);
            }
        }

        /// <summary>
        /// The name of variable, that is used in UI and in Text Template,
        /// to retrieving the Content.
        /// </summary>
        /// <remarks>
        /// A value already used by another template in the list is ignored.
        /// </remarks>
        public string VariableName
        {
            get => m_VariableName;
            set
            {
                // A duplicate name is dropped silently without a change notification. Assigning a
                // template its own current name while it is in the list is ignored too, since the
                // list finds it.
                if (UserTextTemplateList.Instance.Contains(value)) return;

                m_VariableName = value;

                OnPropertyChanged(() => VariableName);
            }
        }

        /// <summary>
        /// Check if specified templates have the same Variable Name
        /// </summary>
        /// <param name="obj">Template for compare</param>
        /// <returns>True if templates are equal, otherwise false</returns>
        public override bool Equals(object obj)
        {
            // Equality and hashing depend only on VariableName. Renaming a template used as a hash
            // key changes its hash.
            return obj is UserTextTemplate template && template.VariableName == VariableName;
        }

        /// <summary>
        /// Get hash code of this Template
        /// </summary>
        /// <returns>Information based on Variable Name</returns>
        public override int GetHashCode()
        {
            return VariableName.GetHashCode();
        }

        #region Private implementation

        private string m_Content = Resources.UserTextTemplate_m_Content_CONTENT;
        private string m_Description;
        private string m_DisplayName = Resources.UserTextTemplate_m_DisplayName_New_template;
        private string m_VariableName;

        private static string GetUniqueVarName()
        {
            // The resource prefix is followed by a timestamp to the second in the
            // "yyyyMMdd-HHmmss" pattern.
            return Resources.UserTextTemplate_GetUniqueVarName_user
                   + DateTime.Now.ToString(
                       @"yyyyMMdd-HHmmss",
                       CultureInfo.CurrentCulture);
        }

        #endregion
    }
}
