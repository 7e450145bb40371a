using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using Jam.ExtensionMethods;

namespace Jam.Observables
{
    /// <summary>
    /// Base for bindable screen objects. Values set through SetValue live in a name-keyed store,
    /// and collection values are watched so that changes inside them are reported as changes of the
    /// owning property. Each change re-runs the validation rules registered for that property name
    /// and publishes the results through INotifyDataErrorInfo.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged, INotifyPropertyChanging, INotifyDataErrorInfo
    {
        /// <summary>
        /// See <see cref="INotifyPropertyChanged.PropertyChanged"/>.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// See <see cref="INotifyPropertyChanging.PropertyChanging"/>.
        /// </summary>
        public event PropertyChangingEventHandler? PropertyChanging;
        /// <summary>
        /// Gets a value indicating whether or not this client is in design mode.
        /// </summary>
        public static bool IsInDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());
        /// <summary>
        /// The properties of this object.
        /// </summary>
        private readonly IDictionary<string, object> _properties = new Dictionary<string, object>();
        /// <summary>
        /// The collection changed handlers attached to the property values, by property name.
        /// </summary>
        private readonly IDictionary<string, NotifyCollectionChangedEventHandler> _collectionChangedHandlers = new Dictionary<string, NotifyCollectionChangedEventHandler>();
        /// <summary>
        /// Gets a value indicating whether or not to throw an exception when an invalid property name is passed to <see cref="VerifyPropertyName(string)"/>.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }
        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event with the <see cref="PropertyChangedEventArgs"/> of null.
        /// 
        /// "null" is a valid "Property Name" in WPF applications, indicating that all properties have changed.
        /// </summary>
        public virtual void OnAllPropertiesChanged()
        {
            // Avoid allocation if possible.
            if (this.PropertyChanged == null)
                return;
            // A null property name is the WPF convention for "all properties changed".
            PropertyChangedEventArgs vEventArgs = new PropertyChangedEventArgs(null);
            this.PropertyChanged?.Invoke(this, vEventArgs);
        }
        /// <summary>
        /// Raises the <see cref="PropertyChanged" /> event.
        /// </summary>
        /// <param name="pPropertyName">The name of the property that has changed.</param>
        public virtual void OnPropertyChanged([CallerMemberName] string? pPropertyName = null)
        {
            // Get the current value of the property: the stored value, replaced by the live getter
            // result when a public property of that name exists, so validation sees what the
            // getter returns, also for properties that are not stored through SetValue.
            this._properties.TryGetValue(pPropertyName!, out var vNewValue);
            if(GetType().GetProperty(pPropertyName!) is { } vPropertyInfo)
                vNewValue = vPropertyInfo.GetValue(this, null);
            // With an explicit type argument and two arguments, this resolves to the private
            // validation overload, not the public old/new overload. So every change notification
            // re-validates the property before listeners are told.
            this.OnPropertyChanged<object?>(pPropertyName!, vNewValue);
            // Create the PropertyChangedEventArgs.
            PropertyChangedEventArgs vEventArgs = new PropertyChangedEventArgs(pPropertyName);
            // Raise the event.
            this.PropertyChanged?.Invoke(this, vEventArgs);
        }
        /// <summary>
        /// Raises the <see cref="PropertyChanged{TValue}"/> event.
        /// </summary>
        /// <typeparam name="TValue">The type of the value of the property.</typeparam>
        /// <param name="pPropertyName">The name of the property that has changed.</param>
        /// <param name="pOldValue">The old value of the property.</param>
        /// <param name="pNewValue">The new value of the property.</param>
        public void OnPropertyChanged<TValue>(string pPropertyName, TValue pOldValue, TValue pNewValue)
        {
            // An early exit skips building the event arguments when nobody listens.
            if (this.PropertyChanged == null)
                return;
            // This args type carries the old and new values. Listeners that know the type can read
            // them, and others see a plain property change.
            Jam.ComponentModel.PropertyChangedEventArgs<TValue> vEventArgs = new Jam.ComponentModel.PropertyChangedEventArgs<TValue>(pPropertyName, pOldValue, pNewValue);
            this.PropertyChanged?.Invoke(this, vEventArgs);
        }
        /// <summary>
        /// Raises the <see cref="PropertyChanging"/> event.
        /// </summary>
        /// <param name="pPropertyName">The name of the property that's changing.</param>
        public void OnPropertyChanging(string pPropertyName)
        {
            // The delegate is copied to a local so that an unsubscribe on another thread between
            // the null check and the call cannot cause a null invocation.
            var vHandler = this.PropertyChanging;
            if (vHandler == null)
                return;
            vHandler(this, new PropertyChangingEventArgs(pPropertyName));
        }
        /// <summary>
        /// Warns the developer if this object does not have a public property with the specified name.
        /// Calls to this method are omitted in a Release build.
        /// </summary>
        /// <param name="pRopertyName">The name of the property.</param>
        [Conditional("DEBUG")]
        public virtual void VerifyPropertyName(string pRopertyName)
        {
            // Verify that the property name matches a real, public, instance property on this object.
            var vPropertyInfo = TypeDescriptor.GetProperties(this)[pRopertyName];
            // The name is looked up through TypeDescriptor, so custom type descriptors are
            // honoured. Whether this throws is controlled only by ThrowOnInvalidPropertyName.
            if (vPropertyInfo == null)
            {
                string vMessage = "Invalid property name: " + pRopertyName;
                if (this.ThrowOnInvalidPropertyName)
                    throw new InvalidArgumentException(vMessage);
            }
        }
        /// <summary>
        /// Gets the value of a property.
        /// </summary>
        /// <typeparam name="T">The type of property.</typeparam>
        /// <param name="pPropertyName">Optional. The name of the property.</param>
        /// <returns>The value of the property.</returns>
        protected T GetValue<T>([CallerMemberName] string pPropertyName = "")
            => (T)this._properties.GetOrDefault(pPropertyName, default(T));
        /// <summary>
        /// Sets the value of a property.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="pNewValue">The new value of the property.</param>
        /// <param name="pPropertyName">Optional. The name of the property.</param>
        protected void SetValue<T>(T pNewValue, [CallerMemberName] string pPropertyName = "")
        {
            object? vOldValue = this._properties.GetOrDefault(pPropertyName, null);
            // Equals compares boxed value types by value and reference types by their own Equals.
            // Setting the same value, including the same collection instance, raises nothing and
            // leaves the handlers untouched.
            if (Equals(vOldValue, pNewValue))
                return;
            if (vOldValue is INotifyCollectionChanged vOldValueNotifyCollectionChanged
                && this._collectionChangedHandlers.TryGetValue(pPropertyName, out var vOldHandler))
            {
                // The old collection is unsubscribed before the new one is attached. Otherwise a
                // discarded collection would keep raising changes for this property and keep this
                // object reachable.
                vOldValueNotifyCollectionChanged.CollectionChanged -= vOldHandler;
                this._collectionChangedHandlers.Remove(pPropertyName);
            }
            if (pNewValue is INotifyCollectionChanged vNewValueNotifyCollectionChanged)
            {
                // The lambda captures the property name, so any change inside the collection
                // raises a change for that property, which also re-runs its validation. The
                // handler is kept so it can be detached exactly when the value is replaced.
                NotifyCollectionChangedEventHandler vNewHandler = (_, _) => OnPropertyChanged(pPropertyName);
                this._collectionChangedHandlers[pPropertyName] = vNewHandler;
                vNewValueNotifyCollectionChanged.CollectionChanged += vNewHandler;
            }
            // The new value is stored before the notification, because the notification path reads
            // it back through GetValue or the getter.
            this._properties.AddOrUpdate(pPropertyName, pNewValue);
            this.OnPropertyChanged(pPropertyName);
        }
        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="pProperty">The property.</param>
        protected virtual void OnPropertyChanged<T>(Expression<Func<T>> pProperty)
        {
            // The expression must be a property access such as () => this.Name. Only its member
            // name is used.
            var vPropertyName = pProperty.GetPropertyName();
            this.OnPropertyChanged(vPropertyName);
        }
        /// <summary>
        /// Raises the <see cref="PropertyChanged{TValue}"/> event.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <typeparam name="TValue">The type of the value of the property.</typeparam>
        /// <param name="pProperty">The property.</param>
        /// <param name="pOldValue">The old value of the property.</param>
        /// <param name="pNewValue">The new value of the property.</param>
        protected virtual void OnPropertyChanged<T, TValue>(Expression<Func<T>> pProperty, TValue pOldValue, TValue pNewValue)
        {
            string vPropertyName = pProperty.GetPropertyName();
            this.OnPropertyChanged(vPropertyName, pOldValue, pNewValue);
        }
        /// <summary>
        /// Raises the <see cref="PropertyChanging"/> event.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="pProperty">The property.</param>
        protected virtual void OnPropertyChanging<T>(Expression<Func<T>> pProperty)
        {
            var vPropertyName = pProperty.GetPropertyName();
            this.OnPropertyChanging(vPropertyName);
        }
        /// <summary>
        /// See <see cref="INotifyDataErrorInfo.ErrorsChanged"/>.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;
        /// <summary>
        /// Gets a value indicating whether or not this object has errors.
        /// </summary>
        public bool HasErrors => this._errors.SelectMany(pErrors => pErrors.Value).Any();
        /// <summary>
        /// The errors of this object.
        /// </summary>
        private readonly IDictionary<string, ISet<ValidationError>> _errors = new Dictionary<string, ISet<ValidationError>>();
        /// <summary>
        /// Gets the validation rules.
        /// </summary>
        protected ValidationRuleCollection ValidationRules => this._validationRules;
        /// <summary>
        /// The validation rules.
        /// </summary>
        private readonly ValidationRuleCollection _validationRules = new ValidationRuleCollection();
        /// See <see cref="INotifyDataErrorInfo.GetErrors(string?)"/>.
        public IEnumerable GetErrors(string? pPropertyName)
        {
            // A null or empty name means the whole object. All errors are returned without
            // severity ordering.
            if (pPropertyName.IsNullOrEmpty())
                return this._errors.SelectMany(pErrors => pErrors.Value);
            if (!this._errors.ContainsKey(pPropertyName!))
                return Array.Empty<object>();
            // Errors for one property are returned most severe first, as a new list, so callers
            // can enumerate it while errors change.
            return this._errors[pPropertyName!].OrderByDescending(pError => pError.Severity).ToList();
        }
        /// <summary>
        /// Raises the <see cref="ErrorsChanged"/> event.
        /// </summary>
        /// <param name="pPropertyName">The name of the property.</param>
        private void OnErrorsChanged(string pPropertyName)
        {
            var vHandler = this.ErrorsChanged;
            if (vHandler != null)
                vHandler(this, new DataErrorsChangedEventArgs(pPropertyName));
            // HasErrors is derived from the error sets, so its change is raised alongside every
            // errors-changed notice to keep bindings to it current.
            this.OnPropertyChanged(() => this.HasErrors);
        }
        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> events.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="pPropertyName">The name of the property.</param>
        /// <param name="pNewValue">The new value of the property.</param>
        private void OnPropertyChanged<TValue>(string pPropertyName, TValue pNewValue)
        {
            // Validate only if and when necessary.
            if (this.ValidationRules.IsEmpty())
                return;
            // Rule names must match the property name exactly, including case.
            var vPropertyRules = this.ValidationRules.Where(pRule => pRule.PropertyName.Equals(pPropertyName, StringComparison.Ordinal)).ToList();
            if (vPropertyRules.IsEmpty())
                return;
            // If the errors collection for the specified property does not exist, create a new collection.
            var vErrors = this._errors.GetOrAdd(pPropertyName, _ => new HashSet<ValidationError>());
            // If the errors collection for this property exists and is not empty, clear its contents, and raise the validation changed event. This ensures that for valid object states, no errors are reported.
            if (vErrors.Any())
            {
                // Errors are cleared and announced before the rules run again. Listeners therefore
                // first see an empty error list for this property, then a second notification if
                // any rule still fails.
                vErrors.Clear();
                this.OnErrorsChanged(pPropertyName);
            }
            // Iterate over each validation rule for the specified property.
            foreach (var vRule in vPropertyRules)
            {
                // If the validation rule is satisfied, continue.
                var vResult = vRule.Validator.Validate(pNewValue);
                if (vResult.IsValid)
                    continue;
                // Add the error to the errors collection.
                vErrors.Add(new ValidationError(vRule.Message ?? vResult.Message!, vRule.Severity));
            }
            // Nothing is raised after validation when every rule passes. The clearing notice above
            // has already reported the valid state.
            if (vErrors.Any())
                this.OnErrorsChanged(pPropertyName);
        }
        /// <summary>
        /// Resets the validation state of this object.
        /// </summary>
        public void ResetErrors()
        {
            // Avoids raising events when there is nothing to reset.
            if (!this._errors.Any())
                return;
            this._errors.Clear();
            // An empty property name tells listeners that errors for all properties may have
            // changed.
            this.OnErrorsChanged(string.Empty);
        }
        /// <summary>
        /// Validates all properties of this object.
        /// </summary>
        protected void ValidateAllProperties()
        {
            // Every public instance property is fed through the same validation path, using its
            // current getter value.
            var vPropertyInfos = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty | BindingFlags.GetProperty);
            for (int vIndex = 0; vIndex < vPropertyInfos.Length; ++vIndex)
            {
                PropertyInfo vPropertyInfo = vPropertyInfos[vIndex];
                object? vPropertyValue = vPropertyInfo.GetValue(this);
                this.OnPropertyChanged(vPropertyInfo.Name, vPropertyValue);
            }
        }
    }
}
