using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Jam.Net;
using Jam.Utils;
using Microsoft.Win32;

using Jam.Diagnostics;
using System.Management;

namespace Jam.Diagnostics
{
    /// <summary>
    /// 
	/// Enhanced version of <see cref="EventLog"/>.
    /// </summary>
    /// <remarks>
    /// This class contains two important new functions:
    /// 
    /// 	- GetSources - This method returns all Windows event log event sources.
    /// 	- UseWMI - This property instructs the class to use WMI to retrieve a list of event sources.
    /// </remarks>
	public class EventLogEx : EventLog
	{
        // constants
        private const string QUERY = @"SELECT Sources FROM Win32_NTEventlogFile";

        private const string NAMESPACE = @"\root\CIMV2";

        #region Properties
        // fields
        private static bool _UseWMI;

        /// <summary>
        /// Gets or sets a value indicating whether [use WMI].
        /// </summary>
        /// <value><c>true</c> if [use WMI]; otherwise, <c>false</c>.</value>
        public static bool UseWMI
        {
            get { return _UseWMI; }
            set { _UseWMI = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets a list of all event log event sources.
        /// </summary>
        /// <returns>Returns a list of all event log event sources.</returns>
        public static IList<string> GetSources()
        {
            // Uses the local host name, so the registry or WMI path is chosen by the same host
            // test as for a remote call.
            return (IList<string>)GetSources(Network.LocalHost);
        }

        /// <summary>
        /// Gets a list of all event log event sources (of a remote host).
        /// </summary>
        /// <param name="pHost">The host.</param>
        /// <returns>Returns a list of all event log event sources.</returns>
        public static IList<string> GetSources(string pHost)
        {
            if (string.IsNullOrEmpty(pHost))
                throw new ArgumentNullException("pHost");
            return GetSources(pHost, new string[0]);
        }

        /// <summary>
        /// Gets a list of all event log event sources (of a remote host).
        /// </summary>
        /// <param name="pHost">The host.</param>
        /// <param name="pLogs">The logs.</param>
        /// <returns>Returns a list of all event log event sources.</returns>
        public static IList<string> GetSources(string pHost, string[] pLogs)
        {
            if (string.IsNullOrEmpty(pHost)) throw new ArgumentNullException("pHost"); 
            if (pLogs == null) throw new ArgumentNullException("pLogs");
            // The flag is static, so switching it changes the lookup path for every caller in the
            // process, not just this one.
            if (UseWMI)
	            return new List<string>(GetSourcesWmi(pHost, pLogs).OfType<string>());
            return new List<string>(GetSourcesNative(pHost, pLogs).OfType<string>());
        }

        /// <summary>
        /// Gets all the targeted log, uses the .NET Framework library.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="logs">The logs.</param>
        /// <returns>Returns a collection with all event log event sources.</returns>
        private static IList GetSourcesNative(string host, string[] logs)
        {
            // Duplicates are refused because one source name can be registered under several logs,
            // and the merged list should name it once.
            StringCollectionEx sources = new StringCollectionEx();
            sources.AllowDuplicates = false;
            // An empty log list means every log: the names come from the subkeys of the EventLog
            // service key on the target machine.
            if (logs.Length == 0)
            {
                if (!Network.IsLocalHost(host))
                {
                    // A remote registry read needs the remote registry service to be reachable on
                    // the host; a failure there surfaces as an exception from this call.
                    using (var lm = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, host))
                    using (RegistryKey rk = lm.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\EventLog"))
                        if (rk != null)
                            logs = rk.GetSubKeyNames();
                }
                else
                {
                    using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\EventLog"))
                        if (rk != null)
                            logs = rk.GetSubKeyNames();
                }
            }
            // If the EventLog key could not be opened, logs stays empty and an empty list is
            // returned.
            foreach (string log in logs)
                sources.AddRange(GetSources(host, log));
            sources.Sort();
            return sources;
        }

        /// <summary>
        /// Gets all the event log event sources for a specified event log, uses the .NET Framework library.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="log">The log.</param>
        /// <returns>Returns a collection with all the event log event sources for a specified event log.</returns>
        private static string[] GetSources(string host, string log)
        {
            // A missing log key yields an empty array rather than null, so the caller's AddRange
            // never receives null.
            string[] sources = new string[0];
            if (Network.IsLocalHost(host))
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\EventLog\" + log))
                    if (rk != null)
                        sources = rk.GetSubKeyNames();
            }
            else
            {
                using (var lm = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, host))
                using (RegistryKey rk = lm.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\EventLog\" + log))
                    if (rk != null)
                        sources = rk.GetSubKeyNames();
            }
            return sources;
        }

        /// <summary>
        /// Gets all the targeted log, uses System.Management in addition to the .NET Framework library.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="logs">The logs.</param>
        /// <returns>Returns a collection with all event log event sources.</returns>
        private static IList GetSourcesWmi(string host, string[] logs)
        {
            // set query options            
            string query = QUERY;
            // Several logs are combined with OR into one WQL filter, so a single query returns one
            // Win32_NTEventlogFile object per matching log.
            if (logs.Length > 0)
            {
                query += string.Format(CultureInfo.InvariantCulture, @" WHERE LogfileName='{0}'", EscapeWql(logs[0]));
                for (int index = 1; index < logs.Length; index++)
                    query += string.Format(CultureInfo.InvariantCulture, @" OR LogfileName='{0}'", EscapeWql(logs[index]));
            }
            // connect
            if (Network.IsLocalHost(host))
                host = string.Empty;
            else if (!host.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase))
                host = string.Concat(@"\\", host);
            // Unlike the registry path, duplicates are not refused here, so a source listed under
            // two logs can appear twice.
            var sources = new StringCollectionEx();
            using (var searcher = new ManagementObjectSearcher(new ManagementScope(host + NAMESPACE), new ObjectQuery(query)))
                foreach (ManagementObject item in searcher.Get())
                {
                    // Sources is read as a string array; a log object without a value is
                    // skipped.
                    string[] messages = (string[])item.Properties["Sources"].Value;
                    if (messages == null)
                        continue;
                    for (int index = 0; index < messages.Length; index++)
                    {
                        string source = messages[index];
                        sources.Add(source);
                    }
                }
            sources.Sort();
            return sources;
        }

        /// <summary>
        /// Escapes a value for use inside a quoted WQL string literal.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Returns the escaped value.</returns>
        private static string EscapeWql(string value)
        {
            // Null and empty values are returned unchanged; an empty value gives a filter that
            // matches no log name.
            if (string.IsNullOrEmpty(value)) return value;
            // Backslashes are doubled before quotes are escaped; in the other order, the backslash
            // added in front of a quote would itself be doubled.
            return value.Replace(@"\", @"\\").Replace("'", @"\'");
        }
        #endregion
	}
}
