/*
 * Routes untyped Validate calls to the typed override by casting to TValue. A mismatched type
 * throws.
 */
namespace Jam.Validation
{
    public abstract class ValidatorBase<TValue> : IValidator, IValidator<TValue>
    {
        ValidationResult IValidator.Validate(object pValue)
        {
            return this.Validate((TValue)pValue);
        }

        public abstract ValidationResult Validate(TValue pValue);
    }
}
