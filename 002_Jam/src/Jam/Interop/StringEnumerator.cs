using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Jam.Interop.Properties;

namespace Jam.Interop
{
    /// <summary>Hands a list of strings to a native caller through <see cref="IStringEnumerator"/>.</summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IStringEnumerator))]
    public class StringEnumerator : IStringEnumerator
    {
        private readonly List<string> mItems;
        /// <summary>
        /// -1 stands for "before the first item", as IEnumerator requires after construction and
        /// Reset.
        /// </summary>
        private int mIndex = -1;

        public StringEnumerator(List<string> pItems)
        {
            // The list is referenced, not copied, so changes to it show through this enumerator.
            mItems = pItems;
        }

        public bool MoveNext()
        {
            // The index stops at Count, so calls past the end keep returning false. For example,
            // with 2 items the index goes 0, 1, 2 and stays at 2.
            if ((mIndex < mItems.Count))
            {
                mIndex++;
            }

            return mIndex < mItems.Count;
        }

        /// <exception cref="InvalidOperationException">Before the first MoveNext or past the end.</exception>
        public string Current
        {
            get
            {
                if ((mIndex < 0 || mIndex >= mItems.Count))
                {
                    throw new InvalidOperationException(Resources.GetLocalizedText08());
                }

                return mItems[mIndex];
            }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public void Reset()
        {
            mIndex = -1;
        }

        /// <summary>Returns a fresh enumerator over the same strings, placed before the first one.</summary>
        public IStringEnumerator GetEnumerator()
        {
            // The copy keeps the new enumerator apart from later changes to this one's list.
            return new StringEnumerator(new List<string>(mItems));
        }

        public void Dispose()
        {
        }
    }
}
