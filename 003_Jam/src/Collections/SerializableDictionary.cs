/*
 * A dictionary that can be written to and read from XML through IXmlSerializable, while the
 * protected constructor keeps the base dictionary's runtime serialization. WriteXml emits one
 * "item" element per entry, holding the key and then the value, each handled by an XmlSerializer
 * obtained for its type. ReadXml walks the same layout back and adds each pair.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;

using Jam;
using Jam.Reflection;
using Jam.ExtensionMethods;

namespace Jam.Collections
{
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary() : base() { }

        public SerializableDictionary(int pCapacity) : base(pCapacity) { }

        public SerializableDictionary(IEqualityComparer<TKey> pComparer) : base(pComparer) { }

        public SerializableDictionary(int pCapacity, IEqualityComparer<TKey> pComparer) : base(pCapacity, pComparer) { }

        public SerializableDictionary(IDictionary<TKey, TValue> pDictionary) : base(pDictionary) { }

        public SerializableDictionary(IDictionary<TKey, TValue> pDictionary, IEqualityComparer<TKey> pComparer) : base(pDictionary, pComparer) { }

        /// <summary>
        /// Lets runtime deserialization rebuild the entries through the base dictionary.
        /// </summary>
        protected SerializableDictionary(SerializationInfo pInfo, StreamingContext pContext) : base(pInfo, pContext) { }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader pReader)
        {
            pReader.MoveToContent();

            // When the extension reports false, nothing further is read and the dictionary is left
            // unchanged.
            if (!pReader.ReadStartElementEX()) return;

            pReader.MoveToContent();

            // MoveToContent at the end of each pass skips whitespace, so this check sees either
            // the next item or the wrapper's end element.
            while (pReader.NodeType != XmlNodeType.EndElement) {
                pReader.ReadStartElement("item");

                var keySerializer = ReflectionUtils.GetXmlSerializer(typeof(TKey));
                var valueSerializer = ReflectionUtils.GetXmlSerializer(typeof(TValue));
                var key = (TKey)keySerializer.Deserialize(pReader);
                var value = (TValue)valueSerializer.Deserialize(pReader);
                // Add throws on a repeated key, and any pairs read before it stay in the
                // dictionary.
                Add(key, value);

                pReader.ReadEndElement();

                pReader.MoveToContent();
            }

            pReader.ReadEndElement();
        }

        public void WriteXml(XmlWriter pWriter)
        {
            // Only the items are written here, because the caller's serializer writes the
            // enclosing element.
            XmlSerializer keySerializer = null;
            foreach (TKey key in Keys) {
                pWriter.WriteStartElement("item");

                keySerializer = ReflectionUtils.GetXmlSerializer(typeof(TKey));
                XmlSerializer valueSerializer = ReflectionUtils.GetXmlSerializer(typeof(TValue));
                keySerializer.Serialize(pWriter, key);
                // The value follows its key, which is the order ReadXml deserializes them in.
                valueSerializer.Serialize(pWriter, this[key]);

                pWriter.WriteEndElement();
            }
        }
    }
}
