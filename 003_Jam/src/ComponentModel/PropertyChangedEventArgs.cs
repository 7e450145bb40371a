namespace Jam.ComponentModel
{
    /// <summary>
    /// A property change that also carries the old and the new value; listeners that do not know
    /// the type see a plain <see cref="System.ComponentModel.PropertyChangedEventArgs"/>.
    /// </summary>
    public class PropertyChangedEventArgs<TValue> : System.ComponentModel.PropertyChangedEventArgs
    {
        /// <summary>
        /// A listener that knows TValue casts to this type to read both values.
        /// </summary>
        public PropertyChangedEventArgs(string pPropertyName, TValue pOldValue, TValue pNewValue)
            : base(pPropertyName)
        {
            OldValue = pOldValue;
            NewValue = pNewValue;
        }

        /// <summary>
        /// Both values are fixed by the constructor.
        /// </summary>
        public TValue OldValue { get; private set; }

        public TValue NewValue { get; private set; }
    }
}
