/*
 * Orders objects of T by the value of one property, for use as an IComparer. Compare reads each
 * object's property by reflection, or compares the objects themselves when there is no descriptor.
 * Nulls sort first, IComparable values compare themselves, and other values fall back to ordinal
 * ToString comparison; descending order negates that result. A name that isn't found directly is
 * split on underscores into a path of nested properties, which is followed one level at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;

namespace Jam.Collections
{
    public class PropertyComparer<T> : IComparer<T>
    {
        private readonly PropertyDescriptor _property;
        private readonly ListSortDirection _direction;

        public PropertyComparer(PropertyDescriptor pRoperty, ListSortDirection pDirection)
        {
            _property = pRoperty;
            _direction = pDirection;
        }

        public int Compare(T pX, T pY)
        {
            object xValue;
            object yValue;
            // With no descriptor the items themselves are compared, for example a list of ints.
            if (_property == null)
            {
                xValue = pX;
                yValue = pY;
            }
            else
            {
                // Get property values
                xValue = Get_Property_Value(pX, _property.Name);
                yValue = Get_Property_Value(pY, _property.Name);
            }

            // Determine sort direction
            return _direction == ListSortDirection.Ascending ? GetReturnValue(xValue, yValue) : GetReturnValueReverse(xValue, yValue);
        }

        public bool Equals(T pXWord, T pYWord)
        {
            return pXWord.Equals(pYWord);
        }

        public int GetHashCode(T pObj)
        {
            return pObj.GetHashCode();
        }

        // Compare x and y based on their types
        private static int GetReturnValue(object pX, object pY)
        {
            if (pX == null)
                return pY == null ? 0 : -1;

            if (pY == null)
                return 1;

            if (pX is IComparable comparable)
                return comparable.CompareTo(pY);

            // Values that aren't IComparable and aren't Equal are ordered by their ToString text,
            // ordinally.
            return pX.Equals(pY) ? 0 : string.CompareOrdinal(pX.ToString(), pY.ToString());
        }

        private static int GetReturnValueReverse(object pX, object pY)
        {
            // Negation also moves nulls to the end: ascending, null against 5 gives -1; descending
            // gives 1.
            return GetReturnValue(pX, pY) * -1;
        }

        // Get property value
        private object Get_Property_Value(T pObj, string pProperty)
        {
            PropertyInfo x;
            try
            {
                x = pObj.GetType().GetProperty(pProperty);
            }
            catch (AmbiguousMatchException)
            {
                // An ambiguous name gives null, so the item sorts as if its value were null.
                return null;
            }
            var info = x;
            if (info != null)
                return info.GetValue(pObj, null);

            return recursPropValue(pObj, pProperty);
        }

        private object recursPropValue(object pObj, string pProperty)
        {
            if (pObj == null)
                return null;

            PropertyInfo PropertyInfo = pObj.GetType().GetProperty(pProperty);
            if (PropertyInfo == null)
            {
                // For "Customer_Address_City", Customer is read first, then the call recurses with
                // "Address_City" and then "City"; a null along the way returns null.
                string[] PropertyNames = pProperty.Split('_');

                PropertyInfo = pObj.GetType().GetProperty(PropertyNames[0]);
                // If the first segment is unknown, the value is null.
                if (PropertyInfo == null)
                    return null;

                StringBuilder propName = new StringBuilder();
                for (int i = 1; i < PropertyNames.Length; i++)
                {
                    propName.Append(PropertyNames[i] + "_");
                }
                var pojo = PropertyInfo.GetValue(pObj, null);
                // The remaining segments are rejoined with underscores and the trailing one is
                // trimmed.
                return recursPropValue(pojo, propName.ToString().TrimEnd('_'));
            }
            else
            {
                return PropertyInfo.GetValue(pObj, null);
            }
        }
    }
}
