/*
 * A mutable, serializable key/value pair with value equality. Two pairs are equal when both key
 * and value match under their types' default equality comparers, and the hash combines both parts
 * so equal pairs hash alike. ToString formats the two parts with the invariant culture, passing
 * null for a null key or value.
 */
using System;
using System.Collections.Generic;
using jz = global::FxResources.Jam.Utils.Strings;

namespace Jam.ErrorReporting
{
    [Serializable]
    public struct SerializableKeyValuePair<TKey, TValue> : IEquatable<SerializableKeyValuePair<TKey, TValue>>
    {
        private TKey m_Key;
        private TValue m_Value;

        public TKey Key
        {
            get { return m_Key; }

            set { m_Key = value; }
        }

        public TValue Value
        {
            get { return m_Value; }

            set { m_Value = value; }
        }

        public SerializableKeyValuePair(TKey pKey, TValue pValue)
        {
            // A struct constructor must assign every field before it can call the property
            // setters, hence the defaults first.
            m_Key = default(TKey);
            m_Value = default(TValue);
            Key = pKey;
            Value = pValue;
        }

        public bool Equals(SerializableKeyValuePair<TKey, TValue> pOther)
        {
            return EqualityComparer<TKey>.Default.Equals(Key, pOther.Key) &&
                   EqualityComparer<TValue>.Default.Equals(Value, pOther.Value);
        }

        public override bool Equals(object pObj)
        {
            if (ReferenceEquals(null, pObj))
            {
                return false;
            }

            // Rejects null and any other type, including pairs with different type arguments.
            return (pObj is SerializableKeyValuePair<TKey, TValue>) && Equals((SerializableKeyValuePair<TKey, TValue>) pObj);
        }

        public override int GetHashCode()
        {
            // The default comparer hashes null as 0. Example: a key hash of 1 and a value hash of
            // 2 give 397 ^ 2 = 399, while swapping them gives 794 ^ 1 = 795, so the order of the
            // parts matters.
            return (EqualityComparer<TKey>.Default.GetHashCode(Key) * 397) ^ EqualityComparer<TValue>.Default.GetHashCode(Value);
        }

        public static bool operator ==(SerializableKeyValuePair<TKey, TValue> pLeft, SerializableKeyValuePair<TKey, TValue> pRight)
        {
            return pLeft.Equals(pRight);
        }

        public static bool operator !=(SerializableKeyValuePair<TKey, TValue> pLeft, SerializableKeyValuePair<TKey, TValue> pRight)
        {
            return !(pLeft == pRight);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, jz.dvr(9377), Key != null ? Key.ToString() : null, Value != null ? Value.ToString() : null);
        }
    }
}
