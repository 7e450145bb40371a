/*
 * Validates a list of hostnames separated by semicolons or commas by passing each trimmed entry to
 * the inherited single-hostname check. Null or empty input passes.
 */
using System;
using System.Linq;
using Jam.ExtensionMethods;


namespace Jam.Validation
{
    public class MultiHostnameValidator : HostnameValidator
    {
        public override ValidationResult Validate(string pValue)
        {
            if (pValue.IsNullOrEmpty())
                return new ValidationResult(true);

            // Empty entries from doubled separators are dropped, so "a;;b" checks only two names.
            var validationResults = pValue.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => base.Validate(v.Trim())).ToList();

            if (validationResults.All(r => r.IsValid))
                return new ValidationResult(true);

            // The messages of all failed entries are joined, one per line.
            return new ValidationResult(false, validationResults.Where(vr => !vr.IsValid).Select(vr => vr.Message).ToString(Environment.NewLine));
        }
    }
}
