/*
 * Accepts a null or empty path, or one that starts with a slash and contains no NUL character.
 * Anything else fails, with the path formatted into a resource message.
 */
using System.Globalization;


namespace Jam.Validation
{
    public sealed class UnixDirectoryPathValidator : ValidatorBase<string>
    {
        public override ValidationResult Validate(string pValue)
        {
            if (string.IsNullOrEmpty(pValue))
                return new ValidationResult(true);

            if (!pValue.StartsWith("/") || pValue.Contains('\0'.ToString(CultureInfo.InvariantCulture)))
                return new ValidationResult(false, string.Format(CultureInfo.InvariantCulture, ValidatorResource.ErrorString_ePathCould_not_be_resolvedError, pValue));
            return new ValidationResult(true);
        }
    }
}
