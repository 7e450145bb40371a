using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Jam.ActiveDirectory
{
    /// <summary>
    /// Helpers for Active Directory queries and LDAP names.
    /// </summary>
    public static class ADUtils
    {
        /// <summary>
        /// Matches a run of hex escapes (\C3\A4, UTF-8 bytes) or a single escaped character (\, or \\).
        /// </summary>
        private static readonly Regex sEscapes = new Regex(@"(?:\\[0-9A-Fa-f]{2})+|\\(.)", RegexOptions.Compiled);

        /// <summary>
        /// Gets the account names (sAMAccountName) of all persons in the current domain.
        /// </summary>
        /// <returns>The account names, in the order the directory returns them.</returns>
        public static List<string> GetAllUsers()
        {
            var lUsers = new List<string>();

            // Without a search root the searcher binds to the domain of the current user.
            using (var lSearcher = new DirectorySearcher("(objectCategory=person)", new[] { "sAMAccountName" }))
            {
                // Paged, so domains with more than the server's size limit are listed completely.
                lSearcher.PageSize = 1000;
                using (SearchResultCollection lResults = lSearcher.FindAll())
                {
                    foreach (SearchResult lResult in lResults)
                    {
                        ResultPropertyValueCollection lValues = lResult.Properties["sAMAccountName"];
                        // An entry without sAMAccountName is skipped.
                        if (lValues.Count > 0)
                            lUsers.Add((string)lValues[0]);
                    }
                }
            }

            return lUsers;
        }

        /// <summary>
        /// Removes the LDAP escapes and quotes from a distinguished name, e.g.
        /// <c>CN="Doe, John", O=Acme\+Co</c> gives <c>CN=Doe, John, O=Acme+Co</c>. Attribute types such as "CN=" stay.
        /// </summary>
        /// <param name="pName">The distinguished name.</param>
        /// <returns>The name without escapes and quotes.</returns>
        public static string RemoveLDIFTokens(string pName)
        {
            string lName = sEscapes.Replace(pName, pMatch =>
            {
                // Group 1 matches only in the single-character branch: "\+" gives "+" and "\\"
                // gives "\".
                if (pMatch.Groups[1].Success)
                    return pMatch.Groups[1].Value;

                // Each hex escape is three characters, so the byte count is length / 3. For
                // example, "\C3\A4" gives 2 bytes, decoded together so a multi-byte UTF-8
                // character comes out whole.
                var lBytes = new byte[pMatch.Length / 3];
                for (int i = 0; i < lBytes.Length; i++)
                    lBytes[i] = byte.Parse(pMatch.Value.Substring(i * 3 + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return Encoding.UTF8.GetString(lBytes);
            });

            // This runs after unescaping, so a quote that was written as an escape is removed as
            // well.
            return lName.Replace("\"", string.Empty);
        }
    }
}
