/*
 * Fails on null or empty strings with a message fixed at construction. The parameterless
 * constructor takes it from the resources, and the other uses whatever the caller passes.
 */
using System;


namespace Jam.Validation
{
    public sealed class StringIsNotNullOrEmptyValidator : ValidatorBase<string>
    {
        private readonly String mErrorMessage;

        public StringIsNotNullOrEmptyValidator()
        {
            this.mErrorMessage = ValidatorResource.ErrorString_eStringCanNotBeNullOrEmptyError;
        }
        public StringIsNotNullOrEmptyValidator(String pErrorMessage)
        {
            this.mErrorMessage = pErrorMessage;
        }

        public override ValidationResult Validate(String pValue)
        {
            // Strings of only whitespace pass.
            if (String.IsNullOrEmpty(pValue) == false)
                return new ValidationResult(true);

            return new ValidationResult(false, this.mErrorMessage);
        }
    }
}
