/*
 * Adapts the object-based IsValid to strings: once the base has reset ErrorMessage, a non-string
 * value fails before the abstract string overload runs.
 */
using System;

namespace Jam.Validators
{
    public abstract class StringValidator : ValidatorBase
    {
        #region Public methods

        public abstract bool IsValid(string pValue);

        public override bool IsValid(object pValue)
        {
            if (!(base.IsValid(pValue)))
            {
                return false;
            }

            String lValue = pValue as String;

            // The as cast also gives null for null input, so the string overloads see null only
            // when called directly.
            if (lValue == null)
            {
                ErrorMessage = ValidatorResource.StringValidator_NotAString;
                return false;
            }

            return IsValid(lValue);
        }

        #endregion Public methods
    }
}
