/*
 * Converts an XmlDocument to an XDocument by streaming its nodes through an XmlNodeReader, which
 * is disposed after loading.
 */
using System.Xml;
using System.Xml.Linq;

namespace Jam.ExtensionMethods
{
    public static class XmlDocumentExtensions
    {
        public static XDocument ToXDocument(this XmlDocument pXMLDocument)
        {
            using(XmlNodeReader
                reader = new XmlNodeReader(pXMLDocument))
            {
                return XDocument.Load(reader);
            }
        }
    }
}
