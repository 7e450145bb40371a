/*
 * Accepts null or empty paths. Otherwise it requires a leading slash, no trailing slash and no NUL
 * character, so "/" and "/tmp/" fail while "/tmp/a" passes.
 */
using System.Globalization;


namespace Jam.Validation
{
    public sealed class UnixFilePathValidator : ValidatorBase<string>
    {
        public override ValidationResult Validate(string pValue)
        {
            if (string.IsNullOrEmpty(pValue))
                return new ValidationResult(true);

            if (!pValue.StartsWith("/") || pValue.EndsWith("/") || pValue.Length <= 1 || pValue.Contains('\0'.ToString(CultureInfo.InvariantCulture)))
                return new ValidationResult(false, string.Format(CultureInfo.InvariantCulture, ValidatorResource.ErrorString_ePathCould_not_be_resolvedError, pValue));
            return new ValidationResult(true);
        }
    }
}
