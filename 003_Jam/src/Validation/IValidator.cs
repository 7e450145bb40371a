namespace Jam.Validation
{
    /// <summary>
    /// Untyped entry, used where the value's type is known only at run time (validation rules).
    /// </summary>
    public interface IValidator
    {
        /// <summary>
        /// Takes object, so the value's type is checked only at run time.
        /// </summary>
        ValidationResult Validate(object pValue);
    }

    /// <summary>
    /// Typed entry; contravariant so a validator of a base type checks values of derived types.
    /// </summary>
    public interface IValidator<in TValue>
    {
        /// <summary>
        /// With "in", an IValidator&lt;object&gt; can stand in for an IValidator&lt;string&gt;.
        /// </summary>
        ValidationResult Validate(TValue pValue);
    }
}
