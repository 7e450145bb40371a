/*
 * Caches Active Directory and Exchange lookups, such as mailbox display names, Exchange server
 * names, mail addresses of all users, of domain admins, of single accounts and of their groups,
 * and group memberships, so that repeated reads reuse one query result. Each public member fills
 * its own field or dictionary on first use through ADQuery or ADUtils helpers and returns the
 * stored value afterwards. Most members first call CheckLastRequeryInterval, which runs Reset once
 * RequeryInterval has passed since the last reset and so clears most caches together. The caching
 * members are synchronized on the instance, and because monitor locks are re-entrant, one member
 * can call others, as GetAccessibleMailAddressesOfUser does.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.Globalization;
using System.Text.RegularExpressions;
using Jam.Diagnostics.Logging;
using Jam.ExtensionMethods;
using Jam.Utils;
using static Jam.ActiveDirectory.ADUtils;

namespace Jam.ActiveDirectory
{
   /// <summary>
   /// Provides methods to get AD information (e.g mails of user or mail recipients of a specific exchange server) with a caching for facilitating the use.
   /// </summary>
   /// <remarks>The general used query interval itself can be set with <see cref="RequeryInterval"/>. <br/>
   /// The cache will be resetted automatically by a general query or by <see cref="Reset"/> each time after the query interval respectively the defined interval has been lapsed.<br/>
   /// Because of any caching the conditions, such as the time period adherence are not evaluated, e.g. do not use it for getting external or hidden mail addresses.
   /// <br/>Usage: <code>Jam.ActiveDirectory.ADCache.DefaultInstance.AllMailboxes;</code>
   ///</remarks>
   public class ADCache
   {
      /// <summary>
      /// Shared lock used only by GetGroupsOfAdUser, which also locks on the instance like the other
      /// synchronized members.
      /// </summary>
      private static readonly object mLock = new object();
      /// <summary>
      /// Captures everything after "cn=Configuration/cn=Servers/cn=" up to the end of an AD name;
      /// for a name ending in "cn=Configuration/cn=Servers/cn=EX01", group 1 is "EX01".
      /// </summary>
      private const string mQueryMailboxesServers = "cn=Configuration/cn=Servers/cn=(.*)$";
      /// <summary>
      /// Matches display names that contain three dash-led blocks of four hex digits followed by a
      /// dash, as in "x-1a2b-3c4d-5e6f-y", or "healthmailbox" followed by 16 hex digits;
      /// AllMailboxes and GetMailboxesForServer skip names that match.
      /// </summary>
      private const string mSystemMailAddressesPattern = "(?:(?:-[0-9a-fA-F]{4}){3}-)|(?:healthmailbox[0-9a-fA-F]{16})";
      private static ADCache mDefaultInstance;
      private Collection<string> mAllMailboxes;
      private StringCollectionEx mDomainAdminMailAdresses;
      private Collection<string> mExchangeStoreServers;
      private StringCollectionEx mLastMailAdresses;
      private readonly int mLastMailAddressesCount;
      private StringCollectionEx mMailAddresses;
      private StringCollectionEx mMailAddressesWithSystemMails;
      private StringCollectionEx mMailAddressesWithoutSystemMails;
      /// <summary>
      /// Keyed by the server name exactly as the caller passes it; Reset does not clear this map.
      /// </summary>
      private Dictionary<string, Collection<string>> mMailboxesOfServers;
      private int? mMailboxesCount;
      /// <summary>
      /// Built in one piece by ADUtils.CreateSendAsAndFullAccessRightsMapping and dropped as a
      /// whole by Reset.
      /// </summary>
      private Dictionary<string, StringCollectionEx> mSendAsFullAccessUsers;
      private Dictionary<string, StringCollectionEx> mMailAddressesOfUsers;
      private Dictionary<string, List<ADGroup>> mAdGroupsOfUsers;
      /// <summary>
      /// Start of the current cache period; CheckLastRequeryInterval adds RequeryInterval to it to
      /// decide when to reset.
      /// </summary>
      private DateTime mLastReset = DateTime.Now;
      private TimeSpan mRequeryInterval = TimeSpan.FromHours(1);

      public ADCache()
      {
         // Reset stamps mLastReset and clears the per-period caches, so a new instance starts with
         // a full period.
         Reset();
      }

      public static ADCache DefaultInstance
      {
         // Created on the first read and shared by every later caller of DefaultInstance.
         get => mDefaultInstance ?? (mDefaultInstance = new ADCache());
      }

      public System.TimeSpan RequeryInterval
      {
         get => mRequeryInterval;
         // A new interval takes effect at the next CheckLastRequeryInterval call and is measured
         // from the last reset, not from the moment it is set.
         set { mRequeryInterval = value; }
      }

      /// <summary>
      /// Returns all mailboxes on this exchange server.
      /// </summary>
      /// <returns>the mailbox displaynames</returns>
      public Collection<string> AllMailboxes
      {
         [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         get
         {
            // The cached list is returned before the interval check, and Reset does not clear
            // mAllMailboxes, so once filled it stays for the life of the instance unless the
            // protected setter replaces it.
            if (mAllMailboxes != null) return mAllMailboxes;
            mAllMailboxes = new Collection<string>();
            CheckLastRequeryInterval();

            using (var results = ADQuery("objectCategory=*", new[] { "displayname" }))
            {
               string name = null;
               foreach (SearchResult result in results)
               {
                  // Entries with no displayname value, or with a value that is not a non-empty
                  // string, are skipped.
                  if (result.Properties["displayname"].Count <= 0) continue;
                  name = result.Properties["displayname"][0] as string;
                  if (string.IsNullOrEmpty(name)) continue;

                  // ignore internal mailboxes
                  if (!Regex.IsMatch(name, mSystemMailAddressesPattern, RegexOptions.IgnoreCase))
                  {
                     mAllMailboxes.Add(name);
                  }
               }
            }

            return mAllMailboxes;
         }
         protected set { mAllMailboxes = value; }
      }

      /// <summary>
      /// Returns all domain users with admin rights.
      /// </summary>
      /// <returns>a list with mail addresses, or empty list</returns>
      public StringCollectionEx DomainAdminMailAdresses
      {
         [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         get
         {
            // The check runs before the null test, so an expired period clears
            // mDomainAdminMailAdresses and this read queries again.
            CheckLastRequeryInterval();
            if (mDomainAdminMailAdresses == null)
            {
               var searchString = string.Format("(memberOf={0})", ADGroup.cDomainAdmins.GroupDN);
               using (var results = ADQuery(searchString, new[] { "samaccountname", "mailnickname" }))
               {
                  mDomainAdminMailAdresses = GetMailAddressesFromADSearchResults(results);
               }
            }

            return mDomainAdminMailAdresses;
         }
         protected set { mDomainAdminMailAdresses = value; }
      }

      /// <summary>
      /// Returns all existing Exchange Servers.
      /// </summary>
      /// <remarks>based on query on property <see cref="mQueryMailboxesServers"/></remarks>
      /// <returns>the servers identified, or empty list</returns>
      public Collection<string> ExchangeStoreServers
      {
         [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         get
         {
            // As with AllMailboxes, a filled list is returned before the interval check and
            // survives Reset.
            if (mExchangeStoreServers != null) return mExchangeStoreServers;
            HashSet<string> resultsSet = new HashSet<string>();
            CheckLastRequeryInterval();

            SearchResultCollection results = null;
            try
            {
               results = ADQuery("(&(msExchLastExchangeChangedTime=*)(!(msExchInconsistentState=*)))", new[] { "name" });
            }
            catch (SystemException se)
            {
               // A failed query is logged at debug level and answered with a fresh empty
               // collection that is not cached, so the next read tries again.
               Log.LogDebug(se.Message);
               return new Collection<string>();
            }
            // A null result is likewise not cached.
            if (results == null) return new Collection<string>();

            using (results)
            {
               foreach (SearchResult result in results)
               {
                  if (result.Properties["name"].Count <= 0) continue;
                  string name = result.Properties["name"][0] as string;
                  if (string.IsNullOrEmpty(name)) continue;

                  Match match = Regex.Match(name, mQueryMailboxesServers, RegexOptions.IgnoreCase);
                  if (match == null) continue;
                  if (!match.Success) continue;
                  if (match.Groups.Count <= 1) continue;

                  // The HashSet drops repeats, so a server found under several objects appears
                  // once; the final order follows HashSet enumeration, not the order of the AD
                  // results.
                  resultsSet.Add(match.Groups[1].ToString());
               }
            }

            mExchangeStoreServers = new Collection<string>();
            foreach (string server in resultsSet)
            {
               mExchangeStoreServers.Add(server);
            }

            return mExchangeStoreServers;
         }
         protected set { mExchangeStoreServers = value; }
      }

      public StringCollectionEx MailAddresses
      {
         [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         get
         {
            // Goes through GetAllMailAddresses and so shares its cache for the list without system
            // addresses.
            return mMailAddresses ?? (mMailAddresses = GetAllMailAddresses(true));
         }
         // Setting this replaces only this field; the list cached inside GetAllMailAddresses keeps
         // its value.
         protected set { mMailAddresses = value; }
      }

      /// <summary>
      /// Gets the number of existing mailboxes
      /// </summary>
      public int MailboxesCount
      {
         [System.Runtime.CompilerServices.MethodImpl(
             System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         get
         {
            CheckLastRequeryInterval();
            if (!mMailboxesCount.HasValue)
            {
               using (var results = ADQuery("mail=*", new[] { "displayName" }))
               {
                  // A null result returns 0 without storing it, so the next read queries again.
                  if (results == null) return 0;
                  // Only the number of matching entries is kept; the requested displayName values
                  // are never read.
                  mMailboxesCount = results.Count;
               }
            }

            return mMailboxesCount.Value;
         }
         protected set { mMailboxesCount = value; }
      }

      /// <summary>
      /// Get the AD groups that the user is a member of
      /// </summary>
      /// <param name="pUpn">the user principal name of the user to process</param>
      /// <returns>a generic List of the ADGroup type, a null reference, if the user has no group refences</returns>
      [System.Runtime.CompilerServices.MethodImpl(
          System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      public List<ADGroup> GetGroupsOfAdUser(string pUpn)
      {
         CheckLastRequeryInterval();
         // This method is synchronized on the instance, so only one thread creates the map.
         if (mAdGroupsOfUsers == null) mAdGroupsOfUsers = new Dictionary<string, List<ADGroup>>();

         // Checked again inside the lock. Dictionary.Add would throw on a duplicate key.
         if (!mAdGroupsOfUsers.ContainsKey(pUpn))
         {
            // mLock is static, so this inner section is also serialized across all ADCache
            // instances, not just this one.
            lock (mLock)
            {
               if (!mAdGroupsOfUsers.ContainsKey(pUpn))
               {
                  // Whatever the lookup returns, null included, is stored, so a UPN with no groups
                  // is not queried again until Reset clears the map.
                  var groups = GetGroupsOfAdUserStandard(pUpn);
                  mAdGroupsOfUsers.Add(pUpn, groups);
                  return groups;
               }
            }
         }

         // A reset runs under the same instance lock, so the map stays set until this lookup.
         return mAdGroupsOfUsers[pUpn];
      }


      [System.Runtime.CompilerServices.MethodImpl(
          System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      public StringCollectionEx GetAccessibleMailAddressesOfUser(string pWindowsUser)
      {
         // The name is lowercased before any lookup because the cache dictionaries use default
         // case-sensitive keys, where "Bob" and "bob" would fill separate entries.
         pWindowsUser =
             pWindowsUser.ToLower(CultureInfo.InvariantCulture);

         // GetMailAddressesOfUser hands back a new collection, so changing AllowDuplicates and
         // adding to it leaves the cached entry untouched.
         StringCollectionEx groupMails = GetMailAddressesOfUser(pWindowsUser);
         groupMails.AllowDuplicates = false;
         StringCollectionEx sendAsFullAccessRights = GetSendAsAndFullAccessMailAddressesOfUser(pWindowsUser);
         // GetSendAsAndFullAccessMailAddressesOfUser returns null for accounts missing from its
         // mapping, hence the check.
         if (sendAsFullAccessRights != null) groupMails.AddRange(sendAsFullAccessRights.ToArray());
         // Group addresses are gathered here first and appended at the end, so the result lists
         // the user's own addresses, then the user's send-as/full-access addresses, then those
         // reached through groups.
         var distinctGroupMails = new StringCollectionEx { AllowDuplicates = false };
         // Each resolved group name goes through the same two cached lookups, so group results are
         // cached under the group name until the next reset.
         foreach (var groupname in ADUtils.ResolveGroupsForUser(pWindowsUser))
         {
            var tmpMails = GetMailAddressesOfUser(groupname);
            if (tmpMails != null) distinctGroupMails.AddRange(tmpMails.ToArray());
            tmpMails = GetSendAsAndFullAccessMailAddressesOfUser(groupname);
            if (tmpMails != null) distinctGroupMails.AddRange(tmpMails.ToArray());
         }
         groupMails.AddRange(distinctGroupMails.ToArray());
         return groupMails;
      }

      [System.Runtime.CompilerServices.MethodImpl(
          System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      public StringCollectionEx GetAllMailAddresses(bool pRemoveSystemAddresses)
      {
         CheckLastRequeryInterval();
         // One cached list exists per flag value; a null entry means that variant has not been
         // queried in this period.
         var cached = pRemoveSystemAddresses ? mMailAddressesWithoutSystemMails : mMailAddressesWithSystemMails;
         if (cached == null)
         {
            using (var results = ADQuery(
                "(&(mail=*)(objectCategory=user))", new[] { "mail", "mailNickname" }))
            {
               // One list is cached for each value of pRemoveSystemAddresses until the next reset.
               cached = GetMailAddressesFromADSearchResults(results, pRemoveSystemAddresses);
            }
            // Stores the list in the field that matches the flag, so the other variant's cache is
            // not overwritten.
            if (pRemoveSystemAddresses) mMailAddressesWithoutSystemMails = cached;
            else mMailAddressesWithSystemMails = cached;
         }

         return cached;
      }

      /// <summary>
      /// On a static method, Synchronized locks on the ADCache type rather than on an instance, so
      /// this helper runs one call at a time across all instances.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      private static StringCollectionEx GetMailAddressesFromADSearchResults(SearchResultCollection pResults, bool pRemoveSystemAddresses = true)
      {
         var mailAddresses = new StringCollectionEx();
         // ConvertToLower is set before any address is added, and Sorted only after all addresses
         // are added.
         mailAddresses.ConvertToLower = true;
         // Null results still yield a configured, empty collection, so callers can cache and
         // enumerate it without a null check.
         if (pResults == null) return mailAddresses;

         foreach (SearchResult result in pResults)
         {
            // The flag is passed on to ADUtils, which decides per search result which SMTP
            // addresses count as system addresses.
            StringCollectionEx tmpMails = ADUtils.GetSMTPAddressesFromADSearchResult(result, pRemoveSystemAddresses);
            mailAddresses.AddRange(tmpMails.ToArray());
         }

         mailAddresses.Sorted = true;
         return mailAddresses;
      }

      [System.Runtime.CompilerServices.MethodImpl(
          System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      public StringCollectionEx GetLastchangedMailAdresses(int pCount)
      {
         CheckLastRequeryInterval();
         // The cached list is reused only when pCount equals mLastMailAddressesCount and a list
         // already exists; otherwise the query runs again.
         if (mLastMailAddressesCount != pCount || mLastMailAdresses == null)
         {
            mLastMailAdresses = null;
            SearchResultCollection results = ADUtils.GetLastChangedUsersAsResults(pCount, new[] { "mail", "mailNickname" });
            mLastMailAdresses = GetMailAddressesFromADSearchResults(results);
         }

         return mLastMailAdresses;
      }

      [System.Runtime.CompilerServices.MethodImpl(
          System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      public StringCollectionEx GetMailAddressesOfUser(string pWindowsUser)
      {
         CheckLastRequeryInterval();
         if (mMailAddressesOfUsers == null)
            mMailAddressesOfUsers = new Dictionary<string, StringCollectionEx>();

         // The key is the account name exactly as passed, so callers must use a consistent case to
         // hit the cache.
         if (!mMailAddressesOfUsers.ContainsKey(pWindowsUser))
         {
            using (
                var results = ADQuery(
                    string.Format("sAMAccountName={0}", EscapeLdapFilterValue(pWindowsUser)), new[] { "mail", "mailNickname" }))
            {
               mMailAddressesOfUsers.Add(
                   pWindowsUser, GetMailAddressesFromADSearchResults(results));
            }
         }

         // Returns a new collection built from the cached one, so callers can change what they get
         // without touching the cache.
         return new StringCollectionEx(mMailAddressesOfUsers[pWindowsUser]);
      }

      /// <summary>
      /// Escapes the LDAP filter special characters as backslash plus two hex digits; for example
      /// "a*(b)" becomes "a\2a\28b\29", and null or empty input is returned unchanged.
      /// </summary>
      private static string EscapeLdapFilterValue(string pValue)
      {
         if (string.IsNullOrEmpty(pValue)) return pValue;
         var builder = new System.Text.StringBuilder(pValue.Length);
         // Each input character is handled once, so the backslashes produced by an escape are
         // never escaped again.
         foreach (char c in pValue)
         {
            switch (c)
            {
               case '\\': builder.Append(@"\5c"); break;
               case '*': builder.Append(@"\2a"); break;
               case '(': builder.Append(@"\28"); break;
               case ')': builder.Append(@"\29"); break;
               case '\0': builder.Append(@"\00"); break;
               default: builder.Append(c); break;
            }
         }
         return builder.ToString();
      }

      [System.Runtime.CompilerServices.MethodImpl(
          System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      public Collection<string> GetMailboxesForServer(string pExchangeServer)
      {
         // The interval check runs only when the server is missing from the map, and Reset does
         // not clear this map, so a stored server list is returned for the life of the instance.
         if (mMailboxesOfServers == null)
         {
            mMailboxesOfServers = new Dictionary<string, Collection<string>>();
         }
         if (!mMailboxesOfServers.ContainsKey(pExchangeServer))
         {
            CheckLastRequeryInterval();

            // Each new server name scans every mailbox that has a home server and keeps only those
            // on that server.
            using (var results = ADQuery("(&(msExchHomeServerName=*)(homeMDB=*))", new[] { "displayName", "msExchHomeServerName" }))
            {
               var mailboxes = new Collection<string>();

               foreach (SearchResult result in results)
               {
                  string displayName = null;
                  if (result.Properties["displayName"].Count > 0) displayName = result.Properties["displayName"][0] as string;
                  string serverName = null;
                  if (result.Properties["msExchHomeServerName"].Count > 0) serverName = result.Properties["msExchHomeServerName"][0] as string;
                  if (string.IsNullOrEmpty(displayName)) continue;
                  if (Regex.IsMatch(
                      displayName, mSystemMailAddressesPattern, RegexOptions.IgnoreCase)) continue;
                  if (string.IsNullOrEmpty(serverName)) continue;
                  // Takes the last cn segment that contains no slash;
                  // "/o=Org/cn=Configuration/cn=Servers/cn=EX01" yields "EX01".
                  Match match = Regex.Match(serverName, @"cn=([^\/]{1,})$", RegexOptions.IgnoreCase);
                  if (!match.Success) continue;
                  serverName = match.Groups[1].ToString();
                  // The comparison is ordinal and case-sensitive, so "ex01" does not match
                  // mailboxes homed on "EX01".
                  if (!serverName.Equals(pExchangeServer, StringComparison.Ordinal)) continue;

                  mailboxes.Add(displayName);
               }

               // An empty list is cached too, so a server with no mailboxes is not scanned again.
               mMailboxesOfServers.Add(pExchangeServer, mailboxes);
            }
         }

         return mMailboxesOfServers[pExchangeServer];
      }

      [System.Runtime.CompilerServices.MethodImpl(
          System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      public StringCollectionEx GetSendAsAndFullAccessMailAddressesOfUser(string pWindowsUser)
      {
         CheckLastRequeryInterval();
         // The whole mapping is built on the first call of a period and serves every account until
         // the next reset.
         mSendAsFullAccessUsers = mSendAsFullAccessUsers ?? ADUtils.CreateSendAsAndFullAccessRightsMapping();

         if (mSendAsFullAccessUsers.ContainsKey(pWindowsUser))
         {
            // This returns the cached collection itself rather than a copy, so a caller that
            // changes it changes the cache; GetAccessibleMailAddressesOfUser only reads it through
            // ToArray.
            return mSendAsFullAccessUsers[pWindowsUser];
         }

         return null;
      }

      [System.Runtime.CompilerServices.MethodImpl(
          System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      protected void CheckLastRequeryInterval()
      {
         // Resets once the interval has fully elapsed: after a reset at 10:00 with a one-hour
         // interval, calls until just before 11:00 return early, and a call at 11:00 or later runs
         // Reset.
         if (mLastReset.AddMinutes(RequeryInterval.TotalMinutes) > DateTime.Now) return;

         Reset();
      }

      [System.Runtime.CompilerServices.MethodImpl(
          System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      public void Reset()
      {
         // Clears only the per-period caches; mAllMailboxes, mExchangeStoreServers and
         // mMailboxesOfServers keep their values.
         mMailAddressesOfUsers = null;
         mSendAsFullAccessUsers = null;
         mMailboxesCount = null;
         // Stamped inside the same instance lock as the clearing, so no synchronized reader sees
         // cleared fields with the old timestamp.
         mLastReset = DateTime.Now;
         mMailAddresses = null;
         mDomainAdminMailAdresses = null;
         mLastMailAdresses = null;
         mMailAddressesWithSystemMails = null;
         mMailAddressesWithoutSystemMails = null;
         mAdGroupsOfUsers = null;
      }
   }
}
