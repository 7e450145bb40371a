using System;
using System.Xml.Serialization;

namespace Jam.Collections
{
    /// <summary>
    /// Encapsulates objects to be queued
    /// </summary>
    [Obsolete("Adopt or it will be removed. (10.06.2015)")]
    public class QueueObject<T> where T : IQueuedObjects
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the  <see cref="QueueObject{T}" /> class.
        /// </summary>
        public QueueObject()
        {
            // A parameterless constructor is required by XmlSerializer when it reads a queued file
            // back.
            DataObject = default(T);
            CurrentAttempt = 0;
            LastException = null;
            Message = String.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the  <see cref="QueueObject{T}" /> class.
        /// </summary>
        /// <param name="pQueueObject">
        /// The p queue object.
        /// </param>
        public QueueObject(T pQueueObject) : this()
        {
            DataObject = pQueueObject;
        }
        #endregion
        /// <summary>
        /// Gets or sets the current attempt.
        /// </summary>
        /// <value>
        /// The current attempt.
        /// </value>
        public int CurrentAttempt
        {
            get { return m_CurrentAttempt; }
            set { m_CurrentAttempt = value; }
        }

        /// <summary>
        /// Gets or sets the data object.
        /// </summary>
        /// <value>
        /// The data object.
        /// </value>
        public T DataObject
        {
            get { return m_DataObject; }
            set { m_DataObject = value; }
        }

        /// <summary>
        /// Gets or sets the last error.
        /// </summary>
        /// <value>
        /// The last exception.
        /// </value>
        [XmlIgnore]
        public Exception LastException
        {
            get { return m_LastException; }
            set { m_LastException = value; }
        }

        /// <summary>
        /// Gets or sets the last time performed.
        /// </summary>
        /// <value>
        /// The last time performed.
        /// </value>
        public long LastTimePerformed
        {
            get { return m_LastTimePerformed; }
            set { m_LastTimePerformed = value; }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }

        /// <summary>
        /// Determines if the queued object is due to be attempted to perform its operation.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the object is due, otherwise <c>false</c>.
        /// </returns>
        public bool IsDue()
        {
            DateTime lDateTime = new DateTime(LastTimePerformed);
            // The wait in minutes grows with the square of the attempt count: after attempts 0, 1,
            // 2 and 3 it is 0, 1, 4 and 9 minutes.
            long lTimeSpan = CurrentAttempt * CurrentAttempt;

            // LastTimePerformed holds local DateTime ticks, so it is compared with local time; a
            // zero value is always due.
            return lDateTime.AddMinutes(lTimeSpan) < DateTime.Now;
        }

        #region Member Variables

        private int m_CurrentAttempt;
        private T m_DataObject;
        private Exception m_LastException;
        private long m_LastTimePerformed;
        private string m_Message;

        #endregion
    }
}
