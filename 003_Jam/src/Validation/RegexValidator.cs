/*
 * Checks that a string is a valid regular expression by constructing a Regex from it and returning
 * the exception message on ArgumentException. A null pattern also ends there.
 */
using System;
using System.Text.RegularExpressions;


namespace Jam.Validation
{
    public sealed class RegexValidator : ValidatorBase<string>
    {
        public override ValidationResult Validate(string pValue)
        {
            try
            {
                new Regex(pValue);
                return new ValidationResult(true);
            }
            catch (ArgumentException exception)
            {
                return new ValidationResult(false, exception.Message);
            }
        }
    }
}
