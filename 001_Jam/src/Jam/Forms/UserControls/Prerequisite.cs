using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;

namespace Jam.Forms.UserControls
{
    /// <summary>
    /// This class represents a prerequisite
    /// </summary>
    public class Prerequisite
    {
        # region Fields

        /// <summary>
        /// Each prerequisite holds its own list, so prerequisites form a tree; the list starts
        /// empty rather than null so AddPrerequisite works on any instance.
        /// </summary>
        private List<Prerequisite> m_Prerequisites = new List<Prerequisite>();
        private string m_PrerequisiteName;
        private string m_RegKey;
        private string m_regPath;
        private string m_RequiredValue;

        #endregion Fields

        #region Constructors

        public Prerequisite()
        { }

        /// <summary>
        /// Only the registry path is set here; name, value name and required value stay null until
        /// set through the properties.
        /// </summary>
        public Prerequisite(string pRegPath)
        {
            m_regPath = pRegPath;
        }

        public Prerequisite(string pPrerequisiteName, string pRegPath)
        {
            m_PrerequisiteName = pPrerequisiteName;
            m_regPath = pRegPath;
        }

        /// <summary>
        /// The registry value name is passed as pRegValue but stored as RegKey, so RegKey names the
        /// value under RegPath, not a subkey.
        /// </summary>
        public Prerequisite(string pRegPath, string pRegValue, string pRequiredValue)
        {
            m_regPath = pRegPath;
            m_RegKey = pRegValue;
            m_RequiredValue = pRequiredValue;
        }

        public Prerequisite(string pPrerequisiteName, string pRegPath, string pRegValue, string pRequiredValue)
        {
            m_PrerequisiteName = pPrerequisiteName;
            m_regPath = pRegPath;
            m_RegKey = pRegValue;
            m_RequiredValue = pRequiredValue;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// gets or sets the prerequisite name
        /// </summary>
        public string PrerequisiteName
        {
            get { return m_PrerequisiteName; }
            set { m_PrerequisiteName = value; }
        }

        /// <summary>
        /// gets or sets other prerequisites
        /// </summary>
        public List<Prerequisite> Prerequisites
        {
            get { return m_Prerequisites; }
            // Assigning null here makes a later AddPrerequisite throw, because the setter does not
            // replace null with an empty list.
            set { m_Prerequisites = value; }
        }

        /// <summary>
        /// gets or sets the registry key
        /// </summary>
        public string RegKey
        {
            get { return m_RegKey; }
            set { m_RegKey = value; }
        }

        /// <summary>
        /// gets or sets the registry path
        /// </summary>
        public string RegPath
        {
            get { return m_regPath; }
            set { m_regPath = value; }
        }

        /// <summary>
        /// gets or sets the required value
        /// </summary>
        public string RequiredValue
        {
            get { return m_RequiredValue; }
            set { m_RequiredValue = value; }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// adds a prerequisite to the inner collection
        /// </summary>
        /// <param name="pPrerequisite">the prerequisite</param>
        public void AddPrerequisite(Prerequisite pPrerequisite)
        {
            // Duplicates and null entries are accepted, and no check is made for cycles.
            m_Prerequisites.Add(pPrerequisite);
        }

        #endregion Public methods
    }
}
