/*
 * Supplies the pieces for per-property validation: an immutable error value compared by message
 * and severity, a rule binding a property name to a validator, a severity and an optional message,
 * and a collection of rules. The collection's Add overloads take the property either as a string
 * or as a lambda expression passed to GetPropertyName. They take either a ready IValidator or a
 * predicate wrapped in a DelegateValidator with a fixed message or a message factory. Every
 * overload ends in the base Collection Add, and severity defaults to Error.
 */
using System;
using System.Linq.Expressions;
using Jam.ExtensionMethods;
using Jam.Validation;

namespace Jam.Observables
{
    public class ValidationError
    {
        public string Message { get; private set; }
        public ValidationSeverity Severity { get; private set; }

        public ValidationError( string pMessage, ValidationSeverity pSeverity )
        {
            Message = pMessage;
            Severity = pSeverity;
        }

        /// <summary>
        /// Expects a non-null argument. Equals(object) only calls it after ruling out null and
        /// other types.
        /// </summary>
        protected bool Equals( ValidationError pOther )
        {
            return string.Equals( Message, pOther.Message ) && Severity == pOther.Severity;
        }

        public override bool Equals( object pObject )
        {
            if( ReferenceEquals( null, pObject ) ) return false;
            if( ReferenceEquals( this, pObject ) ) return true;
            // Requires the exact same runtime type, so a derived error never equals a base one and
            // equality stays symmetric.
            if( pObject.GetType() != GetType() ) return false;
            return Equals( ( ValidationError ) pObject );
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Consistent with Equals: an equal message and severity give equal hashes. A null
                // Message counts as 0, and unchecked lets the multiply by 397 wrap instead of
                // throwing.
                return ( ( Message == null ? 0 : Message.GetHashCode() ) * 397 ) ^ ( int ) Severity;
            }
        }

        public override string ToString()
        {
            // Returns null when the error was built with a null message.
            return Message;
        }
    }

    /// <summary>
    /// Message stays null when the constructor without pMessage is used.
    /// </summary>
    public class ValidationRule
    {
        public string Message { get; }
        public string PropertyName { get; }
        public ValidationSeverity Severity { get; }
        public IValidator Validator { get; }

        public ValidationRule( string pPropertyName, IValidator pValidator, ValidationSeverity pSeverity = ValidationSeverity.Error )
        {
            PropertyName = pPropertyName;
            Severity = pSeverity;
            Validator = pValidator;
        }

        public ValidationRule( string pPropertyName, IValidator pValidator, string pMessage, ValidationSeverity pSeverity = ValidationSeverity.Error )
            : this( pPropertyName, pValidator, pSeverity )
        {
            Message = pMessage;
        }
    }

    public class ValidationRuleCollection : System.Collections.ObjectModel.Collection<ValidationRule>
    {
        /// <summary>
        /// The rule's PropertyName is whatever GetPropertyName returns for the expression.
        /// </summary>
        public void Add<TValue>( Expression<Func<TValue>> pProperty, IValidator pValidator, ValidationSeverity pSeverity = ValidationSeverity.Error )
        {
            Add( new ValidationRule( pProperty.GetPropertyName(), pValidator, pSeverity ) );
        }

        public void Add<TValue>( Expression<Func<TValue>> pProperty, IValidator pValidator, string pMessage, ValidationSeverity pSeverity = ValidationSeverity.Error )
        {
            Add( new ValidationRule( pProperty.GetPropertyName(), pValidator, pMessage, pSeverity ) );
        }

        /// <summary>
        /// With a predicate, the message or factory goes to the DelegateValidator, and the rule's
        /// own Message is left null.
        /// </summary>
        public void Add<TValue>( Expression<Func<TValue>> pProperty, Func<TValue, bool> pValidateFunc, Func<TValue, string> pMessageFactoryFunc, ValidationSeverity pSeverity = ValidationSeverity.Error )
        {
            Add( new ValidationRule( pProperty.GetPropertyName(), new DelegateValidator<TValue>( pValidateFunc, pMessageFactoryFunc ), pSeverity ) );
        }

        public void Add<TValue>( Expression<Func<TValue>> pProperty, Func<TValue, bool> pValidateFunc, string pMessage, ValidationSeverity pSeverity = ValidationSeverity.Error )
        {
            Add( new ValidationRule( pProperty.GetPropertyName(), new DelegateValidator<TValue>( pValidateFunc, pMessage ), pSeverity ) );
        }

        /// <summary>
        /// Same as the expression overloads above, but the property name is given directly as a
        /// string.
        /// </summary>
        public void Add( string pPropertyName, IValidator pValidator, ValidationSeverity pSeverity = ValidationSeverity.Error )
        {
            Add( new ValidationRule( pPropertyName, pValidator, pSeverity ) );
        }

        public void Add( string pPropertyName, IValidator pValidator, string pMessage, ValidationSeverity pSeverity = ValidationSeverity.Error )
        {
            Add( new ValidationRule( pPropertyName, pValidator, pMessage, pSeverity ) );
        }

        public void Add<TValue>( string pPropertyName, Func<TValue, bool> pValidateFunc, Func<TValue, string> pMessageFactoryFunc, ValidationSeverity pSeverity = ValidationSeverity.Error )
        {
            Add( new ValidationRule( pPropertyName, new DelegateValidator<TValue>( pValidateFunc, pMessageFactoryFunc ), pSeverity ) );
        }

        public void Add<TValue>( string pPropertyName, Func<TValue, bool> pValidateFunc, string pMessage, ValidationSeverity pSeverity = ValidationSeverity.Error )
        {
            Add( new ValidationRule( pPropertyName, new DelegateValidator<TValue>( pValidateFunc, pMessage ), pSeverity ) );
        }
    }
}
