/*
 * Adapts a hierarchical enumerator to the .NET IEnumerator pattern by forwarding advance and reset
 * calls to the wrapped instance, which holds all position state.
 */
using System.Collections;

namespace Jam.Enumerators
    {
    public class DotNetEnumerator : IDotNetEnumerator, IEnumerator
        {
        private readonly IHierarchicalEnumerator m_Enum;

        public DotNetEnumerator(IHierarchicalEnumerator pEnum)
            {
            m_Enum = pEnum;
            }

        public bool MoveNext()
            {
            return m_Enum.Next();
            }

        public object Current
            {
            // Yields the wrapped enumerator itself rather than a value; GetCurrent supplies its
            // full path instead.
            get { return m_Enum; }
            }

        public object GetCurrent()
            {
            return m_Enum.GetFullPath();
            }

        public void Reset()
            {
            m_Enum.Reset();
            }
        }
    }
