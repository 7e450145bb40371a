using System;
using System.Xml;

namespace Jam.ExtensionMethods
{
    public static class XmlReaderExtensions
    {
        /// <summary>
        /// Reads the start element of the provided XmlReader and moves one position forward
        /// </summary>
        /// <param name="pReader">The reader to Check</param>
        /// <returns>If reader was at an empty Element the method return false; else it return true</returns>
        public static Boolean ReadStartElementEX(this XmlReader pReader)
        {
            if(pReader == null)
            {
                throw new ArgumentNullException("pReader");
            }
            // IsEmptyElement must be read before ReadStartElement moves the reader, because
            // afterwards it describes the next node.
            Boolean
                result = pReader.IsEmptyElement;
            pReader.ReadStartElement();
            return !result;
        }
    }
}
