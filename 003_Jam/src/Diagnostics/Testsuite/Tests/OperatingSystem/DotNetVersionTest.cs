/*
 * Reads the .NET Framework versions recorded under the local machine's NDP registry key and checks
 * the highest one against a minimum version. Execute calls the registry reader, which collects one
 * Version per readable entry: older entries give a Version string directly, while newer ones give
 * a Release number under a Full subkey that the int mapper turns into a version string. Execute
 * then takes the largest entry. It reports Success with both versions, or Failure with the newest
 * version found, and an empty list is a Failure of its own.
 */
using System;
using System.Collections.Generic;
using Jam.Diagnostics.Testsuite.Interfaces;
using Jam.Diagnostics.Testsuite.Results;
using Jam.Diagnostics.Testsuite.Utils;
using Jam.ExtensionMethods;
using Jam.Properties;
using Microsoft.Win32;

namespace Jam.Diagnostics.Testsuite.Tests.OperatingSystem
{
    /// <summary>
    /// Prüft welche .Net-Versionen auf dem System installiert sind.
    /// </summary>
    public class DotNetVersionTest : DiagnosticTestBase
    {
        #region Properties

        /// <summary>
        /// Die Mindestversion die auf dem System vorhanden sein muss.
        /// </summary>
        public Version MinimumVersion { get; set; }
        #endregion

        #region Ctors

        /// <summary>
        /// Erstellt eine neue <see cref="DotNetVersionTest"/>-Instanz.
        /// </summary>
        public DotNetVersionTest(Version pMinimumVersion)
        {
            // Set only here; the string constructor first runs its argument through the Version
            // parser, so a malformed string throws at construction rather than in Execute.
            MinimumVersion = pMinimumVersion;
        }

        /// <summary>
        /// Erstellt eine neue <see cref="DotNetVersionTest"/>-Instanz.
        /// </summary>
        public DotNetVersionTest(string pMinimumVersion) : this(new Version(pMinimumVersion))
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Führt den Test aus und gibt das Ergebnis zurück.
        /// </summary>
        /// <returns>Ein <see cref="IDiagnosticTestResult"/>-Test mit dem Ergebnis des Testdurchlaufs.</returns>
        public override IDiagnosticTestResult Execute()
        {
            var result = new DiagnosticDefaultTestResult();
            var versionInfos = getNetVersionFromRegistry();

            // No NDP key, or no subkey that yields a version, leaves the list empty; returning
            // here keeps the search below from reporting 0.0 as the newest version.
            if (versionInfos.Count <= 0)
            {
                result.Message = Resources.NoDotNetVersionInfo;
                result.State = DiagnosticTestState.Failure;

                return result;
            }

            // Starts at 0.0 and the loop keeps the larger entry by Version comparison, e.g.
            // entries 2.0.50727 and 4.7.2 leave 4.7.2.
            var maxVersion = new Version();

            foreach (var currentVersion in versionInfos)
                if (currentVersion > maxVersion)
                    maxVersion = currentVersion;

            // Version compares component by component and ranks a missing component below zero, so
            // a mapped "4.8" meets a minimum of "4.7.2" but not one of "4.8.0".
            if (maxVersion >= MinimumVersion)
            {
                result.Message = Resources.Net0IsInstalledNeeded1.FormatString(maxVersion, MinimumVersion);
                result.State = DiagnosticTestState.Success;

                return result;
            }

            result.Message = Resources.NewestVersionInstalledIs0.FormatString(maxVersion);
            result.State = DiagnosticTestState.Failure;

            return result;
        }

        /// <summary>
        /// Returns every version it could read, in registry order and with duplicates kept; Execute
        /// only uses the maximum.
        /// </summary>
        private static List<Version> getNetVersionFromRegistry(string pRegistry = "")
        {
            var versionInfos = new List<Version>(); //list of returned versions

            using (var registryKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, pRegistry))
            using (var ndpKey = registryKey.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\"))
            {
                if (ndpKey == null)
                    return versionInfos; //no .NET

                var versionNames = ndpKey.GetSubKeyNames();

                foreach (var versionName in versionNames)
                {
                    // Only subkeys whose names start with a lowercase v are read; any other subkey
                    // under NDP is skipped.
                    if (!versionName.StartsWith("v", StringComparison.Ordinal))
                        continue;

                    using (var versionKey = ndpKey.OpenSubKey(versionName))
                    {
                        if (versionKey == null)
                            continue;

                        // A missing Version value yields the empty default, which sends the entry
                        // to the Release lookup below instead of the parser.
                        string version = (string)versionKey.GetValue("Version", String.Empty);

                        if (!version.IsNullOrEmpty())
                        {
                            versionInfos.Add(new Version(version)); //Pre 4.0
                            continue;
                        }

                        var subKeyNames = versionKey.GetSubKeyNames();

                        //Version 4.5 and later
                        for (int i = 0; i < subKeyNames.Length; i++)
                        {
                            var subKeyName = subKeyNames[i];

                            using (var subKey = versionKey.OpenSubKey(subKeyName))
                            {
                                // Name is the full registry path of the child key, so this matches
                                // paths such as ...\v4\Full; other children are ignored.
                                if (subKey != null && subKey.Name.Contains("Full"))
                                {
                                    version = getNetVersionFromInt((int)subKey.GetValue("Release", String.Empty));

                                    // A Release below the lowest threshold maps to the empty
                                    // string, so no version is added for that entry.
                                    if (!version.IsNullOrEmpty())
                                        versionInfos.Add(new Version(version));
                                }
                            }
                        }
                    }
                }
            }

            return versionInfos;
        }

        /// <summary>
        /// Checks the thresholds from highest to lowest, so a value maps to the highest version
        /// whose threshold it reaches; e.g. 394900 gives "4.6.2".
        /// </summary>
        private static string getNetVersionFromInt(int pVersion)
        {
            if (pVersion >= 533320)
                return "4.8.1";

            if (pVersion >= 528040)
                return "4.8";

            if (pVersion >= 461808)
                return "4.7.2";

            if (pVersion >= 461308)
                return "4.7.1";

            if (pVersion >= 460798)
                return "4.7";

            if (pVersion >= 394802)
                return "4.6.2";

            if (pVersion >= 394254)
                return "4.6.1";

            if (pVersion >= 393295)
                return "4.6";

            if (pVersion >= 379893)
                return "4.5.2";

            if (pVersion >= 378675)
                return "4.5.1";

            if (pVersion >= 378389)
                return "4.5";

            return String.Empty;
        }
        #endregion
    }
}
