/*
 * Shared base for XML-backed settings providers: it gives subclasses an escaper created on demand
 * and turns a setting's serialized value into a value element. What goes into that element depends
 * on SerializeAs: XML is inserted as markup, binary bytes become Base64 text, and anything else is
 * stored as plain text.
 */
using System;
using System.Xml;
using System.Configuration;

namespace Jam.Configuration
{
   public abstract class XmlSettingsProviderBase : SettingsProviderBase
   {
      private XmlEscaper mEscaper;

      protected internal const string C_SETTING_MEMBER_XPATH = ConstantStrings.C_SETTING_MEMBER_XPATH;

      #region Protected Properties

      protected XmlEscaper Escaper
      {
         get
         {
            // Created on first use and then reused for the life of this provider.
            if (mEscaper == null)
            {
               mEscaper = new XmlEscaper();
            }

            return mEscaper;
         }
      }

      #endregion Protected Properties

      #region Protected Static Functions

      protected static XmlNode SerializeToXmlElement(SettingsProperty setting, SettingsPropertyValue value)
      {
         XmlDocument doc = new XmlDocument();
         XmlElement ret = doc.CreateElement("value");

         // A string serialized value is used as is; only binary settings are checked for a byte
         // array.
         string serialized = value.SerializedValue as string;

         if ((serialized == null) && (setting.SerializeAs == SettingsSerializeAs.Binary))
         {
            byte[] buffer = value.SerializedValue as byte[];

            if (buffer != null)
            {
               serialized = Convert.ToBase64String(buffer);
            }
         }

         if (setting.SerializeAs == SettingsSerializeAs.Xml)
         {
            // The string is parsed as markup, so it must be well-formed XML.
            ret.InnerXml = serialized;
         }
         else
         {
            // A null value is written as empty text.
            ret.InnerText = (serialized == null) ? string.Empty : serialized;
         }

         // Since the fragment from serializedValue is inserted into an XML document,
         // an XML declaration could be in there, remove it
         XmlNode removeNode = null;
         // Only the first declaration found is removed.
         foreach (XmlNode node in ret.ChildNodes)
         {
            if (node.NodeType == XmlNodeType.XmlDeclaration)
            {
               removeNode = node;
               break;
            }
         }

         if (removeNode != null)
         {
            ret.RemoveChild(removeNode);
         }

         // The element belongs to a private document, so callers must import it before adding it
         // to another document.
         return ret;
      }

      #endregion Protected Static Functions
   }
}
