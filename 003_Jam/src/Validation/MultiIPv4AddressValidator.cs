/*
 * Applies the inherited IPv4 check to every trimmed entry of a semicolon- or comma-separated list.
 * Null or empty input is accepted.
 */
using System;
using System.Linq;
using Jam.ExtensionMethods;


namespace Jam.Validation
{
    public class MultiIPv4AddressValidator : IPv4AddressValidator
    {
        public override ValidationResult Validate(string pValue)
        {
            if (pValue.IsNullOrEmpty())
                return new ValidationResult(true);

            // Separators with nothing between them produce no entry to check.
            var validationResults = pValue.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => base.Validate(v.Trim())).ToList();

            if (validationResults.All(r => r.IsValid))
                return new ValidationResult(true);

            // Every failed entry's message is kept, and they are joined by newlines.
            return new ValidationResult(false, validationResults.Where(vr => !vr.IsValid).Select(vr => vr.Message).ToString(Environment.NewLine));
        }
    }
}
