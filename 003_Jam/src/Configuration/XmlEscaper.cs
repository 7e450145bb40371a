/*
 * Converts text to and from its XML-escaped form by routing it through one reused element, setting
 * one side of that element and reading back the other.
 */
using System.Xml;

namespace Jam.Configuration
{
   public class XmlEscaper
   {
      private readonly XmlDocument _mDoc;
      private readonly XmlElement _mElement;

      public XmlEscaper()
      {
         _mDoc = new XmlDocument();
         _mElement = _mDoc.CreateElement("value");
      }

      public string Escape(string xmlString)
      {
         // Null and empty strings come back unchanged without touching the element.
         if (string.IsNullOrEmpty(xmlString))
         {
            return xmlString;
         }

         // Set as text and read back as markup, so "a<b" becomes "a&lt;b".
         _mElement.InnerText = xmlString;
         return _mElement.InnerXml;
      }

      public string Unescape(string escapedString)
      {
         if (string.IsNullOrEmpty(escapedString))
         {
            return escapedString;
         }

         // Parsing as markup turns entities back into characters; input that is not well-formed
         // XML makes this setter throw.
         _mElement.InnerXml = escapedString;
         return _mElement.InnerText;
      }
   }
}
