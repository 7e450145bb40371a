/*
 * Extension methods read typed values from the attributes and child elements of an XElement, in
 * three tiers per value type. A Mandatory method looks up the attribute or child. It throws
 * XmlSchemaException, built from a resource format string, when the attribute or child is missing
 * or its text does not parse, and otherwise returns the parsed value. A Try method wraps that
 * call, turning XmlSchemaException into false plus a default out value, and an OrDefault method
 * turns false into the caller's default. The generic IConvertible tier differs: conversion is
 * handed to GetValueFromAttribute or GetValueFromElement, and its attribute and child Try methods
 * report false only on absence.
 */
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
        /// Resolves the attribute on this element only, then hands the attribute, element and name
        /// to GetValueFromAttribute for conversion. A missing attribute throws XmlSchemaException
        /// whose message gets the attribute name as the first argument and the element name as the
        /// second.
        /// </summary>
        public static T GetValueFromMandatoryAttribute<T>(this XElement pSourceElement, string pAttributeName) where T:IConvertible
        {
            XAttribute
                attribute =
                    pSourceElement.Attribute(
                        pAttributeName);
            
            if (attribute == null)
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_AttributeDoesNotExistOnElementException,
                    pAttributeName,
                    pSourceElement.Name));
            }
            return GetValueFromAttribute<T>(attribute, pSourceElement, pAttributeName);
        }

        /// <summary>
        /// Returns false with default(T) only when the attribute is absent. Once the attribute
        /// exists, GetValueFromAttribute runs outside any try block, so whatever it throws for
        /// unconvertible text reaches the caller instead of becoming false.
        /// </summary>
        public static bool TryGetValueFromAttribute<T>(this XElement pSourceElement, string pAttributeName, out T pResultValue) where T:IConvertible
        {
            XAttribute
                attribute =
                    pSourceElement.Attribute(
                        pAttributeName);
            if (attribute == null)
            {
                // default(T) is null for reference types such as string and zero for numeric
                // types.
                pResultValue = default(T);
                return false;
            }
            pResultValue = GetValueFromAttribute<T>(attribute, pSourceElement, pAttributeName);
            return true;
        }

        /// <summary>
        /// Falls back to pDefaultValue only for a missing attribute, so an attribute present with
        /// unconvertible text still fails. Example: GetValueFromAttributeOrDefault&lt;int&gt;(e,
        /// "count", 10) on an element with no count attribute returns 10.
        /// </summary>
        public static T GetValueFromAttributeOrDefault<T>(this XElement pSourceElement, string pAttributeName, T pDefaultValue = default(T)) where T : IConvertible
        {
            if(!TryGetValueFromAttribute<T>(
                pSourceElement,
                pAttributeName,
                out T
                    resultValue))
            {
                return pDefaultValue;
            }
            return resultValue;
        }

        /// <summary>
        /// Parses an enum attribute in two stages: a numeric check that rejects integers not
        /// defined in TEnum, then Enum.TryParse for names and numbers. The IsEnum check runs first
        /// and throws ArgumentException rather than XmlSchemaException, so the Try and OrDefault
        /// wrappers let it through for a TEnum such as int, which meets the constraints.
        /// </summary>
        public static TEnum GetEnumValueFromMandatoryAttribute<TEnum>(this XElement pSourceElement, string pAttributeName) where TEnum:struct, IComparable, IFormattable, IConvertible
        {
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_ProvidedTypeIsNotAnEnumException,
                    typeof(TEnum)));
            }

            XAttribute
                attribute =
                    pSourceElement.Attribute(
                        pAttributeName);

            if (attribute == null)
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_AttributeDoesNotExistOnElementException,
                    pAttributeName,
                    pSourceElement.Name));
            }

            Int32
                foundValue;
            // Enum.TryParse alone accepts any integer text, even one matching no member, so
            // numeric text is checked against the defined members first. Example: for an enum with
            // members 0 and 1, "5" parses as Int32, IsDefined is false and XmlSchemaException is
            // thrown; "1" passes and Enum.TryParse below yields that member.
            if(Int32.TryParse(attribute.Value,
                out foundValue))
            {
                // Enum.ToObject hands IsDefined a value of TEnum itself rather than a raw Int32,
                // whose type would otherwise have to match the enum's underlying type.
                if (!Enum.IsDefined(typeof(TEnum), Enum.ToObject(typeof(TEnum), foundValue)))
                {
                    throw new XmlSchemaException(String.Format(
                        CultureInfo.CurrentCulture,
                        Resources.XElementExtensions_AttributeValueOfElementParseShortException,
                        pAttributeName,
                        pSourceElement.Name,
                        attribute.Value,
                        typeof(TEnum)));
                }
            }

            TEnum
                foundEnumValue;
            // Non-numeric text skips the check above and reaches this call, which matches member
            // names case-sensitively. If the enum has a member Red, "Red" parses, while "red" or
            // an empty value throws.
            if(!Enum.TryParse(
                attribute.Value,
                out foundEnumValue))
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_AttributeValueOfElementParseShortException,
                    pAttributeName,
                    pSourceElement.Name,
                    attribute.Value,
                    typeof(TEnum)));
            }

            return foundEnumValue;
        }

        /// <summary>
        /// Every XmlSchemaException from the mandatory reader becomes false with default(TEnum): a
        /// missing attribute, an undefined number or an unknown name. default(TEnum) is the zero
        /// value even when zero is not a defined member.
        /// </summary>
        public static bool TryGetEnumValueFromAttribute<TEnum>(this XElement pSourceElement, string pAttributeName, out TEnum pResultValue) where TEnum:struct, IComparable, IFormattable, IConvertible
        {
            try
            {
                pResultValue = pSourceElement.GetEnumValueFromMandatoryAttribute<TEnum>(pAttributeName);
                return true;
            }
            catch(XmlSchemaException)
            {
                pResultValue = default(TEnum);
                return false;
            }
        }

        /// <summary>
        /// Returns pDefaultValue in every case the Try method turns into false; a non-enum TEnum
        /// still throws ArgumentException.
        /// </summary>
        public static TEnum GetEnumValueFromAttributeOrDefault<TEnum>(this XElement pSourceElement, string pAttributeName, TEnum pDefaultValue = default(TEnum)) where TEnum : struct, IComparable, IFormattable, IConvertible
        {
            if(!TryGetEnumValueFromAttribute(
                pSourceElement,
                pAttributeName,
                out TEnum
                    resultValue))
            {
                return pDefaultValue;
            }
            return resultValue;
        }

        /// <summary>
        /// TimeSpan.TryParse uses the current culture's formats, so "01:30:00" gives 1 hour 30
        /// minutes and "2.03:00:00" gives 2 days 3 hours. Rejected text throws XmlSchemaException
        /// with the attribute name, element name, raw text and target type as the four message
        /// arguments.
        /// </summary>
        public static TimeSpan GetTimeSpanValueFromMandatoryAttribute(this XElement pSourceElement, string pAttributeName)
        {
            XAttribute
                attribute =
                    pSourceElement.Attribute(
                        pAttributeName);
            if (attribute == null)
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_AttributeDoesNotExistOnElementException,
                    pAttributeName,
                    pSourceElement.Name));
            }
            TimeSpan
                foundTimeSpan;
            if(!TimeSpan.TryParse(
                attribute.Value,
                out foundTimeSpan))
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_AttributeValueOfElementParseShortException,
                    pAttributeName,
                    pSourceElement.Name,
                    attribute.Value,
                    typeof(TimeSpan)));
            }
            return foundTimeSpan;
        }

        /// <summary>
        /// Despite Mandatory in the name, a missing attribute gives false rather than an exception,
        /// as does unparsable text. Both arrive as XmlSchemaException and become default(TimeSpan),
        /// a zero length.
        /// </summary>
        public static bool TryGetTimeSpanValueFromMandatoryAttribute(this XElement pSourceElement, string pAttributeName, out TimeSpan pResultValue)
        {
            try
            {
                pResultValue = pSourceElement.GetTimeSpanValueFromMandatoryAttribute(pAttributeName);
                return true;
            }
            catch(XmlSchemaException)
            {
                pResultValue = default(TimeSpan);
                return false;
            }
        }

        /// <summary>
        /// Returns pDefaultValue, a zero length unless given, whenever the attribute is missing or
        /// is not valid TimeSpan text.
        /// </summary>
        public static TimeSpan GetTimeSpanValueFromAttributeOrDefault(this XElement pSourceElement, string pAttributeName, TimeSpan pDefaultValue = default(TimeSpan))
        {
            if(!TryGetTimeSpanValueFromMandatoryAttribute(
                pSourceElement,
                pAttributeName,
                out TimeSpan
                    resultValue))
            {
                return pDefaultValue;
            }
            return resultValue;
        }

        /// <summary>
        /// DateTime.TryParse reads the text under the current culture, so day and month order in a
        /// numeric form depends on the machine's regional settings. Unparsable text throws
        /// XmlSchemaException with the same four message arguments as the other attribute readers.
        /// </summary>
        public static DateTime GetDateTimeValueFromMandatoryAttribute(this XElement pSourceElement, string pAttributeName)
        {
            XAttribute
                attribute =
                    pSourceElement.Attribute(
                        pAttributeName);
            if (attribute == null)
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_AttributeDoesNotExistOnElementException,
                    pAttributeName,
                    pSourceElement.Name));
            }
            DateTime
                foundDateTime;
            if(!DateTime.TryParse(
                attribute.Value,
                out foundDateTime))
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_AttributeValueOfElementParseShortException,
                    pAttributeName,
                    pSourceElement.Name,
                    attribute.Value,
                    typeof(DateTime)));
            }
            return foundDateTime;
        }

        /// <summary>
        /// A missing attribute and unparsable text both become false with default(DateTime), which
        /// is DateTime.MinValue.
        /// </summary>
        public static bool TryGetDateTimeValueFromAttribute(this XElement pSourceElement, string pAttributeName, out DateTime pResultValue)
        {
            try
            {
                pResultValue = pSourceElement.GetDateTimeValueFromMandatoryAttribute(pAttributeName);
                return true;
            }
            catch(XmlSchemaException)
            {
                pResultValue = default(DateTime);
                return false;
            }
        }

        /// <summary>
        /// A caller cannot tell a missing or bad attribute from one that parsed to pDefaultValue.
        /// </summary>
        public static DateTime GetDateTimeValueFromAttributeOrDefault(this XElement pSourceElement, string pAttributeName, DateTime pDefaultValue = default(DateTime))
        {
            if(!TryGetDateTimeValueFromAttribute(
                pSourceElement,
                pAttributeName,
                out DateTime
                    resultValue))
            {
                return pDefaultValue;
            }
            return resultValue;
        }

        /// <summary>
        /// Guid.TryParse accepts several layouts, including the hyphenated, bare 32-digit, braced
        /// and parenthesised forms. Anything else, including an empty attribute, throws
        /// XmlSchemaException.
        /// </summary>
        public static Guid GetGuidValueFromMandatoryAttribute(this XElement pSourceElement, string pAttributeName)
        {
            XAttribute
                attribute =
                    pSourceElement.Attribute(
                        pAttributeName);
            if(attribute == null)
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_AttributeDoesNotExistOnElementException,
                    pAttributeName,
                    pSourceElement.Name));
            }
            Guid
                foundGuid;
            if(!Guid.TryParse(
                attribute.Value,
                out foundGuid))
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_AttributeValueOfElementParseShortException,
                    pAttributeName,
                    pSourceElement.Name,
                    attribute.Value,
                    typeof(Guid)));
            }
            return foundGuid;
        }

        /// <summary>
        /// Despite Mandatory in the name, a missing attribute yields false with Guid.Empty rather
        /// than an exception.
        /// </summary>
        public static bool TryGetGuidValueFromMandatoryAttribute(this XElement pSourceElement, string pAttributeName, out Guid pResultValue)
        {
            try
            {
                pResultValue = pSourceElement.GetGuidValueFromMandatoryAttribute(pAttributeName);
                return true;
            }
            catch(XmlSchemaException)
            {
                pResultValue = default(Guid);
                return false;
            }
        }

        /// <summary>
        /// With the default pDefaultValue of Guid.Empty, a failed read and an attribute holding the
        /// all-zero Guid return the same value.
        /// </summary>
        public static Guid GetGuidValueFromAttributeOrDefault(this XElement pSourceElement, string pAttributeName, Guid pDefaultValue = default(Guid))
        {
            if(!TryGetGuidValueFromMandatoryAttribute(
                pSourceElement,
                pAttributeName,
                out Guid
                    resultValue))
            {
                return pDefaultValue;
            }
            return resultValue;
        }

        /// <summary>
        /// Returns the first direct child with the given name, or pDefaultValue, which is null
        /// unless given. Deeper descendants are not searched.
        /// </summary>
        public static XElement GetChildElementOrDefault(this XElement pParentElement, string pChildElementName, XElement pDefaultValue = null)
        {
            if(!TryGetChildElement(
                pParentElement,
                pChildElementName,
                out XElement
                    childElement))
            {
                return pDefaultValue;
            }
            return childElement;
        }

        /// <summary>
        /// The string converts to an XName with no namespace unless it is written in
        /// {namespace}local form. A child in a default namespace is therefore not found and causes
        /// the exception, whose message takes the child name first and the parent name second.
        /// </summary>
        public static XElement GetMandatoryChildElement(this XElement pParentElement, string pChildElementName)
        {
            XElement
                childElement = pParentElement.Element(pChildElementName);
            if (childElement == null)
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_ChildElementNotFoundException,
                    pChildElementName,
                    pParentElement.Name));
            }
            return childElement;
        }

        /// <summary>
        /// A null from Element is the only sign of absence; the out element is null whenever false
        /// is returned.
        /// </summary>
        public static bool TryGetChildElement(this XElement pParentElement, string pChildElementName, out XElement pResultElement)
        {
            pResultElement = pParentElement.Element(pChildElementName);
            return pResultElement != null;
        }

        /// <summary>
        /// The missing-child exception comes from GetMandatoryChildElement, and conversion of the
        /// child is left to GetValueFromElement.
        /// </summary>
        public static T GetValueFromMandatoryChildElement<T>(this XElement pSourceElement, string pChildElementName) where T:IConvertible
        {
            XElement 
                childElement = pSourceElement.GetMandatoryChildElement(pChildElementName);
            return GetValueFromElement<T>(childElement);
        }

        /// <summary>
        /// Returns false only for a missing child. Failures in GetValueFromElement propagate here,
        /// unlike in TryGetValueFromElement, which catches XmlSchemaException.
        /// </summary>
        public static bool TryGetValueFromChildElement<T>(this XElement pSourceElement, string pChildElementName, out T pResultValue) where T:IConvertible
        {
            XElement
                childElement = pSourceElement.GetChildElementOrDefault(pChildElementName, null);
            if(childElement == null)
            {
                pResultValue = default(T);
                return false;
            }
            pResultValue = GetValueFromElement<T>(childElement);
            return true;
        }

        public static T GetValueFromChildElementOrDefault<T>(this XElement pSourceElement, string pChildElementName, T pDefaultValue = default(T)) where T : IConvertible
        {
            // A present child with unconvertible content still throws instead of returning
            // pDefaultValue.
            if(!TryGetValueFromChildElement(
                pSourceElement,
                pChildElementName,
                out T
                    resultValue))
            {
                return pDefaultValue;
            }
            return resultValue;
        }

        /// <summary>
        /// Catches only XmlSchemaException, so any other exception type from GetValueFromElement
        /// still escapes to the caller.
        /// </summary>
        public static bool TryGetValueFromElement<T>(this XElement pSourceElement, out T pResultValue) where T : IConvertible
        {
            try
            {
                pResultValue = GetValueFromElement<T>(pSourceElement);
                return true;
            }
            catch(XmlSchemaException)
            {
                pResultValue = default(T);
                return false;
            }
        }

        public static T GetValueFromElementOrDefault<T>(this XElement pSourceElement, T pDefaultValue = default(T)) where T : IConvertible
        {
            if(!TryGetValueFromElement(
                pSourceElement,
                out T
                    resultValue))
            {
                return pDefaultValue;
            }
            return resultValue;
        }

        /// <summary>
        /// Mirrors the attribute enum reader on the child's text, with both checks in one
        /// condition: numeric text naming no defined member throws before Enum.TryParse could
        /// accept it. The error message has the child name, text and type, but not the parent's
        /// name.
        /// </summary>
        public static TEnum GetEnumValueFromMandatoryChildElement<TEnum>(this XElement pSourceElement, string pChildElementName) where TEnum:struct, IComparable, IFormattable, IConvertible
        {
            if(!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_ProvidedTypeIsNotAnEnumException,
                    typeof(TEnum)));
            }

            XElement
                childElement = pSourceElement.GetMandatoryChildElement(pChildElementName);

            Int32
                foundEnumAsNumber;
            // childElement.Value joins all text inside the child, including text of nested
            // elements. Int32.TryParse allows surrounding whitespace, so " 1 " counts as numeric.
            if(Int32.TryParse(childElement.Value,
                out foundEnumAsNumber) &&
                !Enum.IsDefined(typeof(TEnum), Enum.ToObject(typeof(TEnum), foundEnumAsNumber)))
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_ElementValueOfElementParseShortException,
                    pChildElementName,
                    childElement.Value,
                    typeof(TEnum)));
            }

            TEnum
                foundEnumValue;
            if(!Enum.TryParse(
                childElement.Value,
                out foundEnumValue))
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_ElementValueOfElementParseShortException,
                    pChildElementName,
                    childElement.Value,
                    typeof(TEnum)));
            }

            return foundEnumValue;
        }

        /// <summary>
        /// Turns a missing child, an undefined number or an unknown name into false with
        /// default(TEnum). The ArgumentException for a non-enum TEnum still propagates.
        /// </summary>
        public static bool TryGetEnumValueFromChildElement<TEnum>(this XElement pSourceElement, string pChildElementName, out TEnum pResultValue) where TEnum:struct, IComparable, IFormattable, IConvertible
        {
            try
            {
                pResultValue = pSourceElement.GetEnumValueFromMandatoryChildElement<TEnum>(pChildElementName);
                return true;
            }
            catch(XmlSchemaException)
            {
                pResultValue = default(TEnum);
                return false;
            }
        }

        public static TEnum GetEnumValueFromChildElementOrDefault<TEnum>(this XElement pSourceElement, string pChildElementName, TEnum pDefaultValue = default(TEnum)) where TEnum : struct, IComparable, IFormattable, IConvertible
        {
            if(!TryGetEnumValueFromChildElement(
                pSourceElement,
                pChildElementName,
                out TEnum
                    resultValue))
            {
                return pDefaultValue;
            }
            return resultValue;
        }

        /// <summary>
        /// Applies the culture-dependent TimeSpan parsing of the attribute reader to the child's
        /// full text, including any nested element text.
        /// </summary>
        public static TimeSpan GetTimeSpanValueFromMandatoryChildElement(this XElement pSourceElement, string pChildElementName)
        {
            XElement
                childElement = pSourceElement.GetMandatoryChildElement(pChildElementName);
            TimeSpan
                foundTimeSpan;
            if(!TimeSpan.TryParse(
                childElement.Value,
                out foundTimeSpan))
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_ElementValueOfElementParseShortException,
                    pChildElementName,
                    childElement.Value,
                    typeof(TimeSpan)));
            }
            return foundTimeSpan;
        }

        /// <summary>
        /// A missing child and unparsable text both become false with a zero-length TimeSpan.
        /// </summary>
        public static bool TryGetTimeSpanValueFromChildElement(this XElement pSourceElement, string pChildElementName, out TimeSpan pResultValue)
        {
            try
            {
                pResultValue = pSourceElement.GetTimeSpanValueFromMandatoryChildElement(pChildElementName);
                return true;
            }
            catch(XmlSchemaException)
            {
                pResultValue = default(TimeSpan);
                return false;
            }
        }

        public static TimeSpan GetTimeSpanValueFromChildElementOrDefault(this XElement pSourceElement, string pChildElementName, TimeSpan pDefaultValue = default(TimeSpan))
        {
            if(!TryGetTimeSpanValueFromChildElement(
                pSourceElement,
                pChildElementName,
                out TimeSpan
                    resultValue))
            {
                return pDefaultValue;
            }
            return resultValue;
        }

        /// <summary>
        /// Lookup stays here and parsing lives in GetDateTimeValue, so that method also serves an
        /// element the caller already holds.
        /// </summary>
        public static DateTime GetDateTimeValueFromMandatoryChildElement(this XElement pSourceElement, string pChildElementName)
        {
            XElement
                childElement = pSourceElement.GetMandatoryChildElement(pChildElementName);
            return childElement.GetDateTimeValue();
        }

        /// <summary>
        /// Parses the element's own text under the current culture. The error message uses the
        /// element's XName, so a namespaced element appears in {namespace}local form.
        /// </summary>
        public static DateTime GetDateTimeValue(this XElement pElementToRead)
        {
            DateTime
                foundDateTime;
            if(!DateTime.TryParse(
                pElementToRead.Value,
                out foundDateTime))
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_ElementValueOfElementParseShortException,
                    pElementToRead.Name,
                    pElementToRead.Value,
                    typeof(DateTime)));
            }
            return foundDateTime;
        }

        /// <summary>
        /// A missing child and unparsable text both become false with DateTime.MinValue.
        /// </summary>
        public static bool TryGetDateTimeValueFromChildElement(this XElement pSourceElement, string pChildElementName, out DateTime pResultValue)
        {
            try
            {
                pResultValue = pSourceElement.GetDateTimeValueFromMandatoryChildElement(pChildElementName);
                return true;
            }
            catch(XmlSchemaException)
            {
                pResultValue = default(DateTime);
                return false;
            }
        }

        public static DateTime GetDateTimeValueFromChildElementOrDefault(this XElement pSourceElement, string pChildElementName, DateTime pDefaultValue = default(DateTime))
        {
            if(!TryGetDateTimeValueFromChildElement(
                pSourceElement,
                pChildElementName,
                out DateTime
                    resultValue))
            {
                return pDefaultValue;
            }
            return resultValue;
        }

        public static Version GetVersionValueFromMandatoryChildElement(this XElement pSourceElement, string pChildElementName)
        {
            XElement
                childElement = pSourceElement.GetMandatoryChildElement(pChildElementName);
            Version
                foundVersion;
            if(!Version.TryParse(
                childElement.Value,
                out foundVersion))
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_ElementValueOfElementParseShortException,
                    pChildElementName,
                    childElement.Value,
                    typeof(Version)));
            }
            return foundVersion;
        }

        /// <summary>
        /// Version is a class, so a failure sets the out value to null rather than to a zero
        /// version.
        /// </summary>
        public static bool TryGetVersionValueFromChildElement(this XElement pSourceElement, string pChildElementName, out Version pResultValue)
        {
            try
            {
                pResultValue = pSourceElement.GetVersionValueFromMandatoryChildElement(pChildElementName);
                return true;
            }
            catch(XmlSchemaException)
            {
                pResultValue = null;
                return false;
            }
        }

        /// <summary>
        /// pDefaultValue is null unless given, so the result can be null when the child is missing
        /// or malformed.
        /// </summary>
        public static Version GetVersionValueFromChildElementOrDefault(this XElement pSourceElement, string pChildElementName, Version pDefaultValue = null)
        {
            if(!TryGetVersionValueFromChildElement(
                pSourceElement,
                pChildElementName,
                out Version
                    resultValue))
            {
                return pDefaultValue;
            }
            return resultValue;
        }

        /// <summary>
        /// Lookup stays here and parsing lives in GetGuidFromElement, so that method also serves an
        /// element the caller already holds.
        /// </summary>
        public static Guid GetGuidValueFromMandatoryChildElement(this XElement pSourceElement, string pChildElementName)
        {
            XElement
                childElement = pSourceElement.GetMandatoryChildElement(pChildElementName);
            return childElement.GetGuidFromElement();
        }

        public static bool TryGetGuidValueFromChildElement(this XElement pSourceElement, string pChildElementName, out Guid pResultValue)
        {
            try
            {
                pResultValue = pSourceElement.GetGuidValueFromMandatoryChildElement(pChildElementName);
                return true;
            }
            catch(XmlSchemaException)
            {
                pResultValue = default(Guid);
                return false;
            }
        }

        public static Guid GetGuidValueFromChildElementOrDefault(this XElement pSourceElement, string pChildElementName, Guid pDefaultValue = default(Guid))
        {
            if(!TryGetGuidValueFromChildElement(
                pSourceElement,
                pChildElementName,
                out Guid
                    resultValue))
            {
                return pDefaultValue;
            }
            return resultValue;
        }

        /// <summary>
        /// Accepts the same Guid text layouts as the attribute reader. The error message names the
        /// element by its XName and does not include the parent.
        /// </summary>
        public static Guid GetGuidFromElement(this XElement pElementToRead)
        {
            Guid
                foundGuid;
            if(!Guid.TryParse(
                pElementToRead.Value,
                out foundGuid))
            {
                throw new XmlSchemaException(String.Format(
                    CultureInfo.CurrentCulture,
                    Resources.XElementExtensions_ElementValueOfElementParseShortException,
                    pElementToRead.Name,
                    pElementToRead.Value,
                    typeof(Guid)));
            }
            return foundGuid;
        }

        /// <summary>
        /// Only XmlSchemaException from GetBase64ByteArrayValueFromMandatoryChildElement becomes
        /// false, with a null out array.
        /// </summary>
        public static bool TryGetBase64ByteArrayValueFromChildElement(this XElement pSourceElement, string pChildElementName, out Byte[] pResultValue)
        {
            try
            {
                pResultValue = pSourceElement.GetBase64ByteArrayValueFromMandatoryChildElement(pChildElementName);
                return true;
            }
            catch(XmlSchemaException)
            {
                pResultValue = null;
                return false;
            }
        }

        /// <summary>
        /// Returns pDefaultValue, null unless given, whenever the Try method reports false.
        /// </summary>
        public static Byte[] GetGetBase64ByteArrayValueFromChildElementOrDefault(this XElement pSourceElement, string pChildElementName, Byte[] pDefaultValue = null)
        {
            if(!TryGetBase64ByteArrayValueFromChildElement(
                pSourceElement,
                pChildElementName,
                out Byte[]
                    resultValue))
            {
                return pDefaultValue;
            }
            return resultValue;
        }
    }
}
