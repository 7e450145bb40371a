/*
 * Copies an exception and its inner-exception chain into plain string properties that
 * XmlSerializer can write. The live exception is kept only in OriginalException, which is excluded
 * from XML. Each level builds a nested instance from InnerException, and the innermost one is
 * built from null, so the chain ends with one node whose properties are all null rather than with
 * a null InnerExceptionData.
 */
using System;
using System.Xml.Serialization;

namespace Jam.ErrorReporting
{
    public class XmlSerializableExceptionData
    {
        private string m_ExceptionString;

        private string m_ExceptionType;

        private XmlSerializableExceptionData m_InnerExceptionData;

        private string m_Message;

        private Exception m_OriginalException;

        private string m_StackTrace;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild instances, and those
        /// instances come back with OriginalException null.
        /// </summary>
        public XmlSerializableExceptionData()
        {
        }

        public XmlSerializableExceptionData(Exception pException)
        {
            OriginalException = pException;

            if (pException != null)
            {
                ExceptionString = pException.ToString();

                ExceptionType = pException.GetType().ToString();

                Message = pException.Message;

                StackTrace = pException.StackTrace;

                InnerExceptionData = new XmlSerializableExceptionData(pException.InnerException);
            }
        }

        public string ExceptionString
        {
            get { return m_ExceptionString; }

            set { m_ExceptionString = value; }
        }

        public string ExceptionType
        {
            get { return m_ExceptionType; }

            set { m_ExceptionType = value; }
        }

        public XmlSerializableExceptionData InnerExceptionData
        {
            get { return m_InnerExceptionData; }

            set { m_InnerExceptionData = value; }
        }

        public string Message
        {
            get { return m_Message; }

            set { m_Message = value; }
        }

        [XmlIgnore]
        public Exception OriginalException
        {
            get { return m_OriginalException; }
            private set { m_OriginalException = value; }
        }

        public string StackTrace
        {
            get { return m_StackTrace; }

            set { m_StackTrace = value; }
        }

        /// <summary>
        /// Returns null for an instance built from null, or for one deserialized without
        /// ExceptionString.
        /// </summary>
        public override string ToString()
        {
            return ExceptionString;
        }
    }
}
