using Jam.Properties;
using System;
using System.Globalization;
using System.Xml.Linq;
using System.Xml.Schema;

namespace Jam.ExtensionMethods
{
    public static partial class XElementExtensions
    {
        /// <summary>
        /// Converts the attribute's value to T with the invariant culture. A value that cannot be
        /// converted throws XmlSchemaException naming the attribute, the element, the value and T.
        /// </summary>
        private static T GetValueFromAttribute<T>(XAttribute pAttribute, XElement pSourceElement, string pAttributeName) where T : IConvertible
        {
            try
            {
                // The invariant culture makes "1.5" read the same whatever the user's culture is.
                return (T)Convert.ChangeType(pAttribute.Value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                // Only conversion failures are wrapped; other exceptions pass through unchanged.
                // The message uses the current culture because it is shown to a person, while
                // parsing stays invariant.
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_AttributeValueOfElementParseException,
                    pAttributeName,
                    pSourceElement.Name,
                    pAttribute.Value,
                    typeof(T),
                    ex.Message), ex);
            }
        }

        /// <summary>
        /// Converts the element's value to T with the invariant culture. A value that cannot be
        /// converted throws XmlSchemaException naming the element, the value and T.
        /// </summary>
        private static T GetValueFromElement<T>(XElement pElement) where T : IConvertible
        {
            try
            {
                // XElement.Value joins the text of all descendants, so an element with child
                // elements is converted from their text run together.
                return (T)Convert.ChangeType(pElement.Value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                // Same wrapping as for attributes, but the message names the element itself
                // instead of an attribute of it.
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_ElementValueOfElementParseException,
                    pElement.Name,
                    pElement.Value,
                    typeof(T),
                    ex.Message), ex);
            }
        }

        /// <summary>
        /// Reads a required child element holding Base64 text. A missing child or text that is not
        /// Base64 throws XmlSchemaException.
        /// </summary>
        public static Byte[] GetBase64ByteArrayValueFromMandatoryChildElement(this XElement pSourceElement, string pChildElementName)
        {
            // A missing child throws before any decoding is tried.
            XElement
                childElement = pSourceElement.GetMandatoryChildElement(pChildElementName);
            try
            {
                // White space inside the text is ignored, and an empty element gives an empty
                // array.
                return Convert.FromBase64String(childElement.Value);
            }
            catch (FormatException ex)
            {
                // This is the short message: it has no inner exception text.
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_ElementValueOfElementParseShortException,
                    pChildElementName,
                    childElement.Value,
                    typeof(Byte[])), ex);
            }
        }
    }
}
