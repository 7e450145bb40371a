using System;

namespace Jam.Validation
{
    /// <summary>
    /// Checks a value with a function; when the function gives false, the result carries the
    /// message, either fixed or built from the value.
    /// </summary>
    public class DelegateValidator<TValue> : ValidatorBase<TValue>
    {
        private readonly Func<TValue, bool> mValidateFunc;
        private readonly Func<TValue, string> mMessageFactoryFunc;

        public DelegateValidator(Func<TValue, bool> pValidateFunc, Func<TValue, string> pMessageFactoryFunc)
        {
            this.mValidateFunc = pValidateFunc;
            this.mMessageFactoryFunc = pMessageFactoryFunc;
        }

        /// <summary>
        /// The fixed message is wrapped in a function that ignores the value.
        /// </summary>
        public DelegateValidator(Func<TValue, bool> pValidateFunc, string pMessage)
            : this(pValidateFunc, v => pMessage)
        {
        }

        public override ValidationResult Validate(TValue pValue)
        {
            // The validate function is called without a null check, so a null one throws on the
            // first call.
            if (this.mValidateFunc(pValue))
                return new ValidationResult(true);

            // A null message factory still gives a failed result, just without a message.
            return new ValidationResult(false, this.mMessageFactoryFunc?.Invoke(pValue));
        }
    }
}
