using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Jam.Utils
{
    /// <summary>
    /// Writes the contents of an object as text: simple values as they are, enumerations item by item,
    /// other objects as "Name=value" for every public field and property, descending into members that
    /// are objects themselves down to a given depth.
    /// </summary>
    public class ObjectDumper
    {
        private readonly TextWriter _writer;
        private readonly int _depth;
        /// <summary>
        /// Current nesting depth, also the indent in steps of two spaces; every increment is undone
        /// after its descent.
        /// </summary>
        private int _level;

        private ObjectDumper(int pDepth, TextWriter pWriter)
        {
            _depth = pDepth;
            _writer = pWriter;
        }

        public static void Write(object pElement, int pDepth, TextWriter pWriter)
        {
            // Starts at level 0 without a prefix; with pDepth 0 only the top object's own line is
            // written.
            new ObjectDumper(pDepth, pWriter).WriteObject(null, pElement);
        }

        private void WriteObject(string pPrefix, object pElement)
        {
            // Null, strings and every value type go on one line of their own; structs are not
            // opened up.
            if (pElement == null || IsSimple(pElement))
            {
                WriteIndent();
                _writer.Write(pPrefix);
                WriteValue(pElement);
                _writer.WriteLine();
                return;
            }

            if (pElement is IEnumerable lEnumerable)
            {
                foreach (var lItem in lEnumerable)
                {
                    // Nested collections get a "..." line and are expanded only below the depth
                    // limit. Other items, strings included, are written at the current level.
                    if (lItem is IEnumerable && !(lItem is string))
                    {
                        WriteIndent();
                        _writer.Write(pPrefix);
                        _writer.WriteLine("...");
                        if (_level < _depth)
                        {
                            _level++;
                            WriteObject(pPrefix, lItem);
                            _level--;
                        }
                    }
                    else
                    {
                        WriteObject(pPrefix, lItem);
                    }
                }
                return;
            }

            // Methods, events and other members without a value are dropped by TryGetValue.
            var lMembers = pElement.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance);
            WriteIndent();
            _writer.Write(pPrefix);
            var lFirst = true;
            var lChildren = new List<KeyValuePair<string, object>>();
            foreach (var lMember in lMembers)
            {
                if (!TryGetValue(pElement, lMember, out var lValue, out var lType))
                    continue;
                // Complex values are collected and expanded only after the header line is
                // finished, so that line stays whole.
                if (lValue != null && !IsSimple(lValue))
                    lChildren.Add(new KeyValuePair<string, object>(lMember.Name, lValue));
                if (!lFirst)
                    _writer.Write("  ");
                lFirst = false;
                _writer.Write(lMember.Name);
                _writer.Write("=");
                // For complex values the declared type decides the marker: "..." for collections,
                // "{ }" otherwise.
                if (lValue == null || IsSimple(lValue))
                    WriteValue(lValue);
                else
                    _writer.Write(typeof(IEnumerable).IsAssignableFrom(lType) ? "..." : "{ }");
            }
            _writer.WriteLine();

            // At the depth limit children appear only by name on the header line.
            if (_level >= _depth)
                return;
            foreach (var lChild in lChildren)
            {
                _level++;
                // The member name becomes the prefix, e.g. "Address: " before the child's own
                // members.
                WriteObject(lChild.Key + ": ", lChild.Value);
                _level--;
            }
        }

        /// <summary>
        /// Indexers and write-only properties give false; only exceptions thrown by a getter are
        /// swallowed.
        /// </summary>
        private static bool TryGetValue(object pElement, MemberInfo pMember, out object pValue, out Type pType)
        {
            pValue = null;
            pType = null;
            try
            {
                if (pMember is FieldInfo lField)
                {
                    pType = lField.FieldType;
                    pValue = lField.GetValue(pElement);
                    return true;
                }
                if (pMember is PropertyInfo lProperty && lProperty.CanRead && lProperty.GetIndexParameters().Length == 0)
                {
                    pType = lProperty.PropertyType;
                    pValue = lProperty.GetValue(pElement, null);
                    return true;
                }
            }
            catch (TargetInvocationException)
            {
                // A property that throws is left out of the dump.
            }
            return false;
        }

        private static bool IsSimple(object pValue)
        {
            return pValue is ValueType || pValue is string;
        }

        private void WriteIndent()
        {
            for (var i = 0; i < _level; i++)
                _writer.Write("  ");
        }

        private void WriteValue(object pValue)
        {
            // DateTime shows only its short date in the current culture; strings are quoted, other
            // values use the writer's formatting.
            if (pValue == null)
                _writer.Write("null");
            else if (pValue is DateTime lDate)
                _writer.Write(lDate.ToShortDateString());
            else if (pValue is string)
                _writer.Write("\"{0}\"", pValue);
            else
                _writer.Write(pValue);
        }
    }
}
