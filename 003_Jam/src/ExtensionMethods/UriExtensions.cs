/*
 * Extension methods that build new Uri values from an existing one. They append a sub path for two
 * accepted schemes, merge dictionary entries into the query, and add a trailing string when it is
 * absent. Each returns a new Uri or the input itself.
 */
using System;
using System.Collections.Generic;
using System.Web;


namespace Jam.ExtensionMethods
{
    public static class UriExtensions
    {
        /// <summary>
        /// Creates a new <see cref="Uri"/> that combines the current <see cref="Uri"/> with a sub path.
        /// </summary>
        /// <param name="pUri">The <see cref="Uri"/> to extend.</param>
        /// <param name="pSubPath">The new sub path.</param>
        public static Uri AppendSubPath(this Uri pUri, string pSubPath)
        {
            // Only the two schemes named by these resource strings are handled, compared ignoring
            // case; any other scheme returns pUri without the sub path.
            if (pUri.Scheme.Equals(ResourceStrings.dvr(10884), StringComparison.OrdinalIgnoreCase) ||
                pUri.Scheme.Equals(ResourceStrings.dvr(10881), StringComparison.OrdinalIgnoreCase))
            {
                // The cases below join base and sub path by whether each already has the
                // ResourceStrings.dvr(10895) string at the joint.
                if (!pUri.OriginalString.EndsWith(ResourceStrings.dvr(10895), StringComparison.Ordinal))
                {
                    if (!pSubPath.StartsWith(ResourceStrings.dvr(10895), StringComparison.Ordinal))
                        return new Uri(pUri.OriginalString + ResourceStrings.dvr(10895) + pSubPath);
                    return new Uri(pUri.OriginalString + pSubPath);
                }

                // When both sides have it, trailing '/' characters are trimmed from the base
                // first.
                if (pSubPath.StartsWith(ResourceStrings.dvr(10895), StringComparison.Ordinal))
                    return new Uri(pUri.OriginalString.TrimEnd('/') + pSubPath);
                return new Uri(pUri.OriginalString + pSubPath);
            }

            return pUri;
        }

        public static Uri AddParameters(this Uri pUri, Dictionary<string, string> pParametersDictionary)
        {
            if (pParametersDictionary.IsNull()) throw new ArgumentNullException(ResourceStrings.dvr(10889));

            var aUriBuilder = new UriBuilder(pUri);
            
            // Existing parameters are parsed first so they survive; Add keeps earlier values under
            // a repeated key instead of replacing them.
            var aQuery = HttpUtility.ParseQueryString(aUriBuilder.Query);

            foreach (var aPair in pParametersDictionary)
                aQuery.Add(aPair.Key, aPair.Value);

            aUriBuilder.Query = aQuery.ToString();
            return aUriBuilder.Uri;
        }

        public static Uri EnsureTrailingSlash(this Uri pUri)
        {
            if (!pUri.OriginalString.EndsWith(ResourceStrings.dvr(11111), StringComparison.Ordinal))
            {
                return new Uri(pUri.OriginalString + ResourceStrings.dvr(11111));
            }
            
            return pUri;
        }
    }
}
