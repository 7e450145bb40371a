/*
 * Writes every public instance property of the runtime type, including inherited ones, as an
 * element named after the property. Each element's content comes from a serializer for that
 * property's type. ReadXml walks the same property list and expects the elements in that same
 * order.
 */
using Jam.ExtensionMethods;
using Jam.Reflection;

using System;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Jam.ActiveDirectory
  {
  [Serializable]
  public class ADSerializableCache : ADCache, IXmlSerializable
    {
    #region IXmlSerializable Members

    public XmlSchema GetSchema() => null;
    public void ReadXml(XmlReader pReader)
      {
      XmlSerializer lSerializer;
      PropertyInfo[] lPropertyInfos = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
      PropertyInfo lPropertyInfo;
      int lPropertyIndex = 0;
      XmlNodeType lNodeType = pReader.MoveToContent();

      // A false result ends reading before any property is set.
      if (!pReader.ReadStartElementEX())
        {
        return;
        }

      pReader.MoveToContent();

      while (lPropertyIndex < lPropertyInfos.Length)
        {
        lPropertyInfo = lPropertyInfos[lPropertyIndex];

        // ReadStartElement throws when the next element's name differs from this property's, so
        // the written order must match this order.
        pReader.ReadStartElement(lPropertyInfo.Name);
        lSerializer = lPropertyInfo.PropertyType.GetXmlSerializer();

        lPropertyInfo.SetValue(this, lSerializer.Deserialize(pReader), null);

        pReader.ReadEndElement();
        lPropertyIndex++;
        }

      // Consumes the end tag of the outer element that ReadStartElementEX entered.
      pReader.ReadEndElement();
      }

    /// <summary>
    /// No outer element is written here; the caller supplies it.
    /// </summary>
    public void WriteXml(XmlWriter pWriter)
      {
      Type lType = GetType();
      PropertyInfo[] lPropertyInfo = lType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
      int lPropertyIndex = 0;

      while (lPropertyIndex < lPropertyInfo.Length)
        {
        PropertyInfo lItem = lPropertyInfo[lPropertyIndex];

        pWriter.WriteStartElement(lItem.Name);

        lItem.PropertyType.GetXmlSerializer().Serialize(pWriter, lItem.GetValue(this, null));

        pWriter.WriteEndElement();
        lPropertyIndex++;
        }
      }
    #endregion
    }
  }
