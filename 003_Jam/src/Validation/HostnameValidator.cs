using System.Text.RegularExpressions;
using Jam.ExtensionMethods;

namespace Jam.Validation
{
    /// <summary>
    /// Checks a host name by RFC 1123: at most 253 characters, dot-separated labels of 1 to 63
    /// letters, digits or hyphens that neither start nor end with a hyphen; one trailing dot is
    /// allowed.
    /// </summary>
    public class HostnameValidator : ValidatorBase<string>
    {
        /// <summary>
        /// One label: 1 to 63 characters with a letter or digit at both ends and hyphens only
        /// inside. "a-b" matches; "-ab" and "ab-" do not.
        /// </summary>
        private static readonly Regex cLabel = new Regex("^[A-Za-z0-9]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?$");

        public override ValidationResult Validate(string pValue)
        {
            if (IsValidHostname(pValue))
                return new ValidationResult(true);

            return new ValidationResult(false, ValidatorResource.ErrorString_eInvalidHostname.FormatStringInv(pValue));
        }

        private static bool IsValidHostname(string pValue)
        {
            if (string.IsNullOrEmpty(pValue))
                return false;

            // Only one trailing dot is stripped, so "host.." leaves an empty label that fails
            // below.
            string lName = pValue.EndsWith(".") ? pValue.Substring(0, pValue.Length - 1) : pValue;
            // The 253 limit applies after stripping, so a name of 254 characters ending in a dot
            // still passes.
            if (lName.Length == 0 || lName.Length > 253)
                return false;

            foreach (string lLabel in lName.Split('.'))
            {
                if (!cLabel.IsMatch(lLabel))
                    return false;
            }

            return true;
        }
    }
}
