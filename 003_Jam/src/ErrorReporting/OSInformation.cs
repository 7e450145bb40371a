/*
 * Collects an operating system and runtime snapshot for an error report. The constructor that
 * takes unhandled-exception arguments fills it by querying WMI for the OS name, reading a registry
 * value to extend the OS version, deriving bitness from the pointer size, and walking LocalMachine
 * registry keys for version strings. The parameterless constructor leaves every field at its
 * default, and the public setters let a caller fill the values in instead. ToString lays the four
 * pieces out as separate lines, joining the version list with a separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Text;
using Jam.ExtensionMethods;
using Microsoft.Win32;
using jz = global::FxResources.Jam.Utils.Strings;

namespace Jam.ErrorReporting
{
    public class OSInformation
    {
        /// <summary>
        /// Created once and never replaced: FrameworkVersions has no setter, so callers add to this
        /// list in place.
        /// </summary>
        private readonly List<string> m_FrameworkVersions = new List<string>();
        private string m_Bitness;

        private bool m_IsCLRTerminating;

        private string m_OS;

        private string m_OSVersion;

        /// <summary>
        /// Leaves the strings null, the flag false and the version list empty until the properties
        /// are set.
        /// </summary>
        public OSInformation()
        {
        }

        /// <summary>
        /// OS, version and registry work all run before pEventArgs is touched, so a null argument
        /// throws at the IsTerminating read only after those queries.
        /// </summary>
        public OSInformation(UnhandledExceptionEventArgs pEventArgs)
        {
            OS = GetOSName();
            OSVersion = GetOSFullVersionName();
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, giving "32" or "64".
            // This describes the process, not the OS, and the invariant culture keeps the digits
            // plain.
            Bitness = (IntPtr.Size * 8).ToString(CultureInfo.InvariantCulture);
            IsCLRTerminating = pEventArgs.IsTerminating;
            // The list is fresh at this point, so it ends up holding exactly the sorted registry
            // results.
            FrameworkVersions.AddRange(DotNetFrameworkVersions);
        }

        public string Bitness
        {
            get { return m_Bitness; }
            set { m_Bitness = value; }
        }

        public List<string> FrameworkVersions
        {
            get { return m_FrameworkVersions; }
        }

        public string FrameworkVersionsString
        {
            // Uses a different jz.dvr string as the join argument from the one ToString passes for
            // the same list.
            get { return FrameworkVersions.ToString(jz.dvr(10106)); }
        }

        public bool IsCLRTerminating
        {
            get { return m_IsCLRTerminating; }
            set { m_IsCLRTerminating = value; }
        }

        public string OS
        {
            get { return m_OS; }
            set { m_OS = value; }
        }

        public string OSVersion
        {
            get { return m_OSVersion; }
            set { m_OSVersion = value; }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // Each AppendLine adds a newline, so the result ends with one after the version line.
            sb.AppendLine(jz.dvr(10052).FormatString(jz.dvr(10036), OS, OSVersion));

            sb.AppendLine(jz.dvr(10022).FormatString(jz.dvr(10004), Bitness));

            sb.AppendLine(jz.dvr(10085).FormatString(jz.dvr(10088), IsCLRTerminating));

            sb.AppendLine(jz.dvr(10085).FormatString(jz.dvr(10013), FrameworkVersions.ToString(jz.dvr(9993))));

            return sb.ToString();
        }

        /// <summary>
        /// Builds a new list on every read, so each access queries the registry again. The first
        /// pass opens a fixed subkey in the 32-bit view and maps its integer value to a name. The
        /// second pass walks the prefixed child keys of ndpKeyName, descending one level when a key
        /// has no version value.
        /// </summary>
        private static IEnumerable<string> DotNetFrameworkVersions
        {
            get
            {
                var versions = new List<string>();

                bool found = false;

                var ndpKeyName = jz.dvr(10228);

                var subkeyName = ndpKeyName + jz.dvr(10200);

                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey ndpKey = baseKey.OpenSubKey(subkeyName))
                {
                    // The (int) cast expects a DWORD value. GetVersionFromRegistryValue throws for
                    // values below its lowest threshold, and nothing here catches that, so it
                    // escapes the getter and the constructor.
                    if ((ndpKey != null) && (ndpKey.GetValue(jz.dvr(10177)) != null))
                    {
                        versions.Add(GetVersionFromRegistryValue((int) ndpKey.GetValue(jz.dvr(10177))));

                        // Prevents the second pass from descending into children whose names start
                        // with jz.dvr(10156), which it otherwise would do when they lack a version
                        // value.
                        found = true;
                    }
                }

                // An empty machine name opens the local hive, using the process's default registry
                // view rather than the forced 32-bit one above.
                // Mono has no OpenRemoteBaseKey (NotImplementedException); the walk is then skipped.
                try
                {
                using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, string.Empty))
                using (RegistryKey ndpKey = baseKey.OpenSubKey(ndpKeyName))
                {
                    if (ndpKey != null)
                    {
                        var subkeyNames = ndpKey.GetSubKeyNames();

                        for (int i = 0; i < subkeyNames.Length; i++)
                        {
                            string versionKeyName = subkeyNames[i];

                            // The prefix test is ordinal, so it is case- and culture-sensitive.
                            if (versionKeyName.StartsWith(jz.dvr(10185), StringComparison.Ordinal))
                            {
                                RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);

                                string version = (string) versionKey.GetValue(jz.dvr(10187), string.Empty);

                                // sp and install are turned into text with ToString, so a DWORD
                                // install flag is compared against jz.dvr(10150) as decimal
                                // digits, e.g. 1 becomes "1".
                                string sp = versionKey.GetValue(jz.dvr(10171), string.Empty).ToString();

                                string install = versionKey.GetValue(jz.dvr(10163), string.Empty).ToString();

                                // Example: version "4.0.30319" gives "4.0" through ToString(2).
                                // With no install text, "4.0" is added. With a matching install
                                // flag and a non-empty sp, the sp is appended after a separator.
                                // Any other combination adds nothing at this level. A malformed
                                // version makes Version.Parse throw, and that exception
                                // propagates.
                                if (version.Length > 0)
                                {
                                    if (install.IsEmpty())
                                    {
                                        versions.Add(Version.Parse(version).ToString(2));
                                    }
                                    else if ((sp.Length != 0) && (install == jz.dvr(10150)))
                                    {
                                        versions.Add(Version.Parse(version).ToString(2) +
                                                     jz.dvr(10144) + sp);
                                    }
                                }
                                else if (!(versionKeyName.StartsWith(jz.dvr(10156), StringComparison.Ordinal) && found))
                                {
                                    // Reached only for keys without their own version value.
                                    // Unlike the level above, a matching install flag with an
                                    // empty sp still adds an entry, and each entry carries the
                                    // child key's name.
                                    string[] subKeyNames = versionKey.GetSubKeyNames();

                                    for (int j = 0; j < subKeyNames.Length; j++)
                                    {
                                        string versionSubkeyName = subKeyNames[j];

                                        RegistryKey subKey = versionKey.OpenSubKey(versionSubkeyName);

                                        version = (string) subKey.GetValue(jz.dvr(10187), string.Empty);

                                        if (string.IsNullOrEmpty(version) == false)
                                        {
                                            sp = subKey.GetValue(jz.dvr(10171), string.Empty).ToString();
                                            install = subKey.GetValue(jz.dvr(10163), string.Empty).ToString();

                                            if (install.IsEmpty())
                                            {
                                                versions.Add(Version.Parse(version).ToString(2));
                                            }
                                            else if ((sp.Length != 0) &&
                                                     (install == jz.dvr(10150)))
                                            {
                                                // Example: version "4.5.1" in a child named "A" with
                                                // sp "2" gives "4.5", then jz.dvr(10159), then "A",
                                                // then jz.dvr(10144), then "2".
                                                versions.Add(Version.Parse(version).ToString(2) +
                                                             jz.dvr(10159) + versionSubkeyName + jz.dvr(10144) + sp);
                                            }
                                            else if ((install == jz.dvr(10150)))
                                            {
                                                versions.Add(Version.Parse(version).ToString(2) + jz.dvr(10159) + versionSubkeyName);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                }
                catch (NotImplementedException)
                {
                }

                // Sorted with the default string comparer. Duplicates from the two passes are
                // kept.
                versions.Sort();

                return versions;
            }
        }

        /// <summary>
        /// Thresholds are tested from highest to lowest, and the first one pValue reaches decides
        /// the result. For example, 461000 fails 461808 and 461308 but passes 460798, so it returns
        /// jz.dvr(10114).
        /// </summary>
        private static string GetVersionFromRegistryValue(int pValue)
        {
            int release = pValue;

            if (release >= 528040)
            {
                return jz.dvr(10153);
            }

            if (release >= 461808)
            {
                return jz.dvr(10142);
            }

            if (release >= 461308)
            {
                return jz.dvr(10116);
            }

            if (release >= 460798)
            {
                return jz.dvr(10114);
            }

            if (release >= 394802)
            {
                return jz.dvr(10126);
            }

            if (release >= 394254)
            {
                return jz.dvr(9332);
            }

            if (release >= 393295)
            {
                return jz.dvr(9330);
            }

            if (release >= 379893)
            {
                return jz.dvr(9342);
            }

            if (release >= 378675)
            {
                return jz.dvr(9316);
            }

            if (release >= 378389)
            {
                return jz.dvr(9314);
            }

            // Anything below 378389 lands here.
            throw new ArgumentOutOfRangeException(jz.dvr(9326), jz.dvr(9298));
        }

        /// <summary>
        /// If the query returns several objects, the last one's value wins. No objects or a null
        /// property falls back to Environment.OSVersion, as does a missing WMI (NotImplementedException).
        /// A ManagementException yields the version string plus its error code, while other exception
        /// types propagate.
        /// </summary>
        private static string GetOSName()
        {
            string osName = null;

            try
            {
                using (var searcher = new ManagementObjectSearcher(jz.dvr(9276)))
                {
                    using (ManagementObjectCollection collection = searcher.Get())
                    {
                        foreach (ManagementBaseObject mobj in collection)
                        {
                            // Each WMI object is disposed right after its property is read. Only
                            // the value from the last iteration survives in osName.
                            using (mobj)
                            {
                                object rawValue = mobj.GetPropertyValue(jz.dvr(9240));

                                osName = (rawValue == null) ? null : rawValue.ToString();
                            }
                        }

                        return osName ?? Environment.OSVersion.VersionString;
                    }
                }
            }
            catch (ManagementException mex)
            {
                // Formatted with the current culture. Unlike the other paths, this result includes
                // the WMI error code.
                return string.Format(jz.dvr(9216), Environment.OSVersion.VersionString, mex.ErrorCode);
            }
            catch (NotImplementedException)
            {
                // Mono has no WMI: as when the query finds nothing.
                return Environment.OSVersion.VersionString;
            }
        }

        /// <summary>
        /// Version.ToString() prints every defined component, e.g. "6.1.7601.65536". The registry
        /// value is appended only when present.
        /// </summary>
        private static string GetOSFullVersionName()
        {
            string version = Environment.OSVersion.Version.ToString();

            object d;
            try
            {
                d = Registry.GetValue(jz.dvr(9468), jz.dvr(9404), null);
            }
            catch (ArgumentException)
            {
                // Only a key name without a registry root gets here (the hidden-string stand-in
                // gives an empty one): as when the key is missing.
                d = null;
            }
            // Registry.GetValue yields null both for a missing key and for a missing value, since
            // null is the default passed, so either case leaves the version unchanged. Non-string
            // values become text through ToString.
            string sp = (d == null) ? null : d.ToString();

            if (sp != null)
            {
                version += jz.dvr(9382) + sp;
            }

            return version;
        }
    }
}
