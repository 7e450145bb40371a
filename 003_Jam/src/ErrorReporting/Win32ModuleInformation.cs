/*
 * Records a file's name and, when the file exists, its version-resource file version and local
 * last-write time. ToString chooses a name-only format when neither the version nor the time is
 * set, and otherwise the full three-value format.
 */
using System;
using System.Diagnostics;
using System.IO;
using Jam.ExtensionMethods;
using jz = global::FxResources.Jam.Utils.Strings;

namespace Jam.ErrorReporting
{
    public class Win32ModuleInformation
    {
        private string m_FileName;

        private string m_FileVersion;

        private DateTime m_LastWriteTime;

        public Win32ModuleInformation()
        {
        }

        public Win32ModuleInformation(string pFilename)
        {
            if (string.IsNullOrEmpty(pFilename))
            {
                throw new ArgumentException(jz.dvr(9364), jz.dvr(9587));
            }

            FileName = pFilename;

            // For a missing file, FileVersion stays null and LastWriteTime stays
            // default(DateTime), which is exactly what ToString tests for the short format.
            if (File.Exists(pFilename))
            {
                // A file without a version resource can still leave FileVersion null or empty
                // here.
                FileVersion = FileVersionInfo.GetVersionInfo(pFilename).FileVersion;

                LastWriteTime = File.GetLastWriteTime(pFilename);
            }
        }

        public string FileName
        {
            get { return m_FileName; }
            set { m_FileName = value; }
        }

        public string FileVersion
        {
            get { return m_FileVersion; }
            set { m_FileVersion = value; }
        }

        public DateTime LastWriteTime
        {
            get { return m_LastWriteTime; }
            set { m_LastWriteTime = value; }
        }

        public override string ToString()
        {
            // An existing file without version info still has a write time, so it takes the full
            // format with an empty version.
            if (string.IsNullOrEmpty(FileVersion))
            {
                if (LastWriteTime == default(DateTime))
                {
                    return jz.dvr(9573).FormatString(FileName);
                }
            }

            return jz.dvr(9536).FormatString(FileName, FileVersion, LastWriteTime);
        }
    }
}
