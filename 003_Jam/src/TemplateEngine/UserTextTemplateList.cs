using System.Linq;
using System.Runtime.CompilerServices;
using Jam.Observables;

namespace Jam.TemplateEngine
{
    /// <summary>
    /// List of UserTextTemplates
    /// </summary>
    [System.Serializable]
    public sealed class UserTextTemplateList : DeepObservableCollection<UserTextTemplate>
    {
        private UserTextTemplateList()
        {
        }

        /// <summary>
        /// Get instance of List
        /// </summary>
        public static UserTextTemplateList Instance
        {
            // Synchronized on a static getter locks the type, so concurrent first calls create a
            // single instance.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (m_UserTextTemplateList == null)
                {
                    m_UserTextTemplateList = new UserTextTemplateList();
                }
                return m_UserTextTemplateList;
            }
        }

        /// <summary>
        /// Check, if provided Template Variable is contained in this list.
        /// May be used to create new UserTextTemplate with unique name
        /// </summary>
        /// <param name="pTemplateVariable">Template variable, that is searched on list</param>
        /// <returns>True, when variable is found. Otherwise false</returns>
        public bool Contains(string pTemplateVariable)
        {
            // The comparison is ordinal and case-sensitive, so "User1" and "user1" count as
            // different names.
            return this.Any(pItem => pItem.VariableName.Equals(pTemplateVariable, System.StringComparison.Ordinal));
        }

        #region Private implementation

        private static UserTextTemplateList m_UserTextTemplateList;

        #endregion

    }

}
