using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;
using Jam.ExtensionMethods;

namespace Jam.ErrorReporting
{
    /// <summary>
    /// Provides information about the exception which occurred in the
    /// application.
    /// </summary>
    public class ExceptionInformation
    {
        /// <summary>
        /// These lists are initialised inline because they are get-only. XmlSerializer adds loaded
        /// items to these existing instances.
        /// </summary>
        private readonly List<SerializableKeyValuePair<string, string>> additionalInformation = new List<SerializableKeyValuePair<string, string>>();
        private XmlSerializableExceptionData exceptionData;
        private DateTime exceptionTime;
        private readonly List<XmlSerializableExceptionData> innerExceptions = new List<XmlSerializableExceptionData>();

        /// <summary>
        /// Default constructor for supporting serialization
        /// </summary>
        public ExceptionInformation()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ExceptionInformation class.
        /// </summary>
        /// <param name="pExceptionObject">The exception object.</param>
        public ExceptionInformation(object pExceptionObject)
        {
            // The time is local and is recorded even when the object is not an Exception. For such
            // objects only the time is set, and ExceptionData stays null.
            ExceptionTime = DateTime.Now;
            if (!(pExceptionObject is Exception e))
            {
                return;
            }

            ExceptionData = new XmlSerializableExceptionData(e);
            if (e is ExternalException ee)
            {
                // The error code is formatted with the invariant culture, so the text does not
                // depend on the machine's locale settings.
                AdditionalInformation.Add(new SerializableKeyValuePair<string, string>("ErrorCode",
                    ee.ErrorCode.ToString(NumberFormatInfo.InvariantInfo)));
            }

            if (e is ReflectionTypeLoadException re)
            {
                if (re.LoaderExceptions.Length > 0)
                {
                    // Only the first loader message is keyed "LoaderException". The rest get an
                    // empty key, so ToString prints them as ": message" lines following it.
                    AdditionalInformation.Add(new SerializableKeyValuePair<string, string>("LoaderException",
                        re.LoaderExceptions[0].GetExceptionMessage("[None]")));
                    for (int i = 1; i < re.LoaderExceptions.Length; i++)
                    {
                        AdditionalInformation.Add(new SerializableKeyValuePair<string, string>(string.Empty,
                            re.LoaderExceptions[i].GetExceptionMessage("[None]")));
                    }
                }
            }

            // The walk starts at the inner exception because the outer one is already stored in
            // ExceptionData. InnerExceptions is ordered from outermost to innermost. Only the
            // InnerException chain is followed, so the other entries of an AggregateException are
            // not recorded.
            e = e.InnerException;
            while (e != null)
            {
                InnerExceptions.Add(new XmlSerializableExceptionData(e));
                e = e.InnerException;
            }
        }

        /// <summary>
        /// Gets a collection of name/pair values of additional information about the
        /// environment.
        /// </summary>
        [XmlArrayItem("AdditionalInformation")]
        public List<SerializableKeyValuePair<string, string>> AdditionalInformation => additionalInformation;

        /// <summary>
        /// The exception data.
        /// </summary>
        public XmlSerializableExceptionData ExceptionData
        {
            get => exceptionData;
            set => exceptionData = value;
        }

        /// <summary>
        /// The time of the exception
        /// </summary>
        public DateTime ExceptionTime
        {
            get => exceptionTime;
            set => exceptionTime = value;
        }

        /// <summary>
        /// Returns a value indicating whether inner exceptions exist.
        /// </summary>
        [XmlIgnore]
        public bool HasInnerExceptions => InnerExceptions.Count > 0;

        /// <summary>
        /// Gets a collection of inner exceptions.
        /// </summary>
        public List<XmlSerializableExceptionData> InnerExceptions => innerExceptions;

        /// <summary>
        /// Returns a <see langword="string" /> that represents the information represented
        /// by this instance.
        /// </summary>
        /// <returns>
        /// A <see langword="string" /> that represents the information represented
        /// by this instance.
        /// </returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("{0}\r\nTime:      {1}".FormatString("_Exception_", ExceptionTime));
            AdditionalInformation.ForEach(e =>
                builder.AppendLine("{0}: {1}".FormatString(e.Key, e.Value)));
            // ExceptionData is null when the object was not an Exception, or after the
            // parameterless constructor.
            if (ExceptionData != null)
            {
                builder.AppendLine(ExceptionData.ToString());
            }

            InnerExceptions.ForEach(e => builder.AppendLine(e.ToString()));
            return builder.ToString();
        }
    }
}
