using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Jam.ExtensionMethods;

namespace Jam.ErrorReporting
{
    /// <summary>
    /// Encapsulates information about an assembly.
    /// </summary>
    public class AssemblyInformation
    {
        #region private fields

        private string fileVersion;
        private DateTime lastWriteTime;
        private string location;

        #endregion
        #region Constructor

        /// <summary>
        /// Private default constructor.
        /// </summary>
        private AssemblyInformation()
        {
        }

        /// <summary>
        /// Constructor which fills the information class with location data
        /// </summary>
        /// <param name="pLocation">Location of the assembly</param>
        public AssemblyInformation(String pLocation)
        {
            // An empty string is rejected as well as null, although the exception type names only
            // the null case.
            if (String.IsNullOrEmpty(pLocation))
            {
                throw new ArgumentNullException("pLocation");
            }

            // The location is kept even when the file is missing, so the report still names the
            // expected path.
            Location = pLocation;
            if (!File.Exists(pLocation))
            {
                // For a missing file, FileVersion stays null and LastWriteTime stays
                // default(DateTime). ToString relies on these defaults.
                return;
            }

            // The file version comes from the file's version resource, not from the assembly
            // version, and can be null if the file has none.
            FileVersion = FileVersionInfo.GetVersionInfo(Location).FileVersion;
            LastWriteTime = File.GetLastWriteTime(Location);
        }

        #endregion
        #region public properties

        /// <summary>
        /// Version of the assembly.
        /// </summary>
        public String FileVersion
        {
            get { return fileVersion; }
            set { fileVersion = value; }
        }

        /// <summary>
        /// Last time the assembly has been changed
        /// </summary>
        public DateTime LastWriteTime
        {
            get { return lastWriteTime; }
            set { lastWriteTime = value; }
        }

        /// <summary>
        /// Location of the assembly.
        /// </summary>
        public String Location
        {
            get { return location; }
            set { location = value; }
        }

        #endregion
        #region Overrides of Object

        /// <summary>
        /// Returns a string representation of this object.
        /// </summary>
        /// <returns>A string representation of this object.</returns>
        public override String ToString()
        {
            // Both values are unset only when the file was missing or its metadata was empty. In
            // that case only the path is printed, avoiding an empty version and the minimum date.
            if (String.IsNullOrEmpty(FileVersion) && LastWriteTime == default(DateTime))
            {
                return "{0}".FormatString(Location);
            }

            return "{0} ( ver: {1}, last write time {2} )".FormatString(Location, FileVersion, LastWriteTime);
        }

        #endregion
    }
}
