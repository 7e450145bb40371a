using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Jam.Diagnostics;
using Jam.ExtensionMethods;
using Jam.Reflection;
using Jam.Properties;

namespace Jam.Collections
{
    /// <summary>
    /// Provides a queue for objects whose operation has failed.
    /// The queued object can be stored in memory or on the hard disk.
    /// Clients of the queue that require that the operation (which is implemented as a delegate) be performed. If the operations fails, it is queued and performed later.
    /// </summary>
    /// <typeparam name="T"> </typeparam>
    [Obsolete("Adopt or it will be removed. (10.06.2015)")]
    public class MessageQueue<T> where T : IQueuedObjects
    {
        /// <summary>
        /// Gets or sets the instance.
        /// </summary>
        /// <value> The instance. </value>
        public static MessageQueue<T> Instance
        {
            get
            {
                // Lazy creation has no lock, so two threads that first reach this at the same time
                // can each create an instance.
                if (m_Instance == null)
                {
                    m_Instance = new MessageQueue<T>();
                }

                // The queue folder is checked on every read, so changing QueuePath takes effect
                // the next time Instance is read; a relative path resolves against the current
                // directory.
                if (!Directory.Exists(Path.GetFullPath(m_Instance.QueuePath)))
                {
                    Directory.CreateDirectory(Path.GetFullPath(m_Instance.QueuePath));
                }

                return m_Instance;
            }
            set { m_Instance = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [in memory].
        /// </summary>
        /// <value> <c>true</c> if [in memory]; otherwise, <c>false</c> . </value>
        public bool InMemory
        {
            get { return m_InMemory; }
            set { m_InMemory = value; }
        }

        /// <summary>
        /// Gets or sets the max attemps to perform operation.
        /// </summary>
        /// <value> The max attemps to perform operation. </value>
        public int MaxAttempsToPerformOperation
        {
            get { return m_MaxAttempsToPerformOperation; }
            set { m_MaxAttempsToPerformOperation = value; }
        }

        /// <summary>
        /// Gets or sets the queue path.
        /// </summary>
        /// <value> The queue path. </value>
        public string QueuePath
        {
            get { return m_QueuePath; }
            set { m_QueuePath = value; }
        }

        /// <summary>
        /// Gets or sets the timer.
        /// </summary>
        /// <value> The timer. </value>
        public Timer Timer
        {
            get { return m_Timer; }
            set { m_Timer = value; }
        }

        /// <summary>
        /// Queues the object.
        /// First attempt to call the queued objects operation directely.
        /// If the first attempt fails the object is queued and later retried.
        /// Dependend on the settings the queued object it is possible to stor the queued objects on disk.
        /// </summary>
        /// <param name="pObjectToQueue"> The p object to queue. </param>
        public QueueObject<T> QueueObject(T pObjectToQueue)
        {
            QueueObject<T> lQueueObject;

            if (Timer == null)
            {
                // The timer is created only once, on the first enqueue, and it drains files on
                // disk every five minutes from then on.
                StartTimer();
            }

            lQueueObject = new QueueObject<T>(pObjectToQueue);
            // The first try runs on a thread pool thread, so the returned QueueObject shows its
            // outcome through Message and LastException only later.
            ThreadPool.QueueUserWorkItem((param0) =>
                                             {
                                                 int counter = 0;
                                                 QueueObject<T> queueObject = lQueueObject;
                                                 try
                                                 {
                                                     IQueuedObjects lDataObject = queueObject.DataObject;
                                                     lDataObject.PerformOperation();
                                                 }
                                                 catch (Exception ex)
                                                 {
                                                     string lFileName;

                                                     queueObject.LastException = ex;
                                                     IQueuedObjects lIqueuedDataObject = queueObject.DataObject;
                                                     lIqueuedDataObject.FailureReporting(ex);
                                                     queueObject.LastTimePerformed = DateTime.Now.Ticks;
                                                     if (InMemory)
                                                     {
                                                         // The comparison is <=, so a queue with a maximum of
                                                         // 10 gets up to 11 retries one minute apart, each
                                                         // blocking a pool thread; after the last failure the
                                                         // object is just dropped.
                                                         while (counter <= MaxAttempsToPerformOperation)
                                                         {
                                                             Thread.Sleep(60000);
                                                             counter++;
                                                             IQueuedObjects lQueuedDataObject = queueObject.DataObject;
                                                             try
                                                             {
                                                                 lQueuedDataObject.PerformOperation();
                                                                 break;
                                                             }
                                                             catch (Exception retryException)
                                                             {
                                                                 queueObject.LastException = retryException;
                                                             }
                                                         }

                                                         return;
                                                     }

                                                     // Tick-based names keep files in the order they were
                                                     // queued; on a collision with a saved ".qob" file the
                                                     // counter digits are appended to the name, up to 1000
                                                     // tries.
                                                     lFileName = Path.Combine(QueuePath, DateTime.Now.Ticks.ToString(CultureInfo.CurrentCulture));
                                                     while (File.Exists(lFileName + ".qob"))
                                                     {
                                                         if (counter > 1000)
                                                         {
                                                             queueObject.Message = Resources.MsgQueueObjCouldNotBeQueued;
                                                             return;
                                                         }

                                                         lFileName += counter;
                                                         counter++;
                                                     }

                                                     try
                                                     {
                                                         File.WriteAllText(lFileName + ".qob", ReflectionUtils.SerializeAsXML(queueObject));
                                                     }
                                                     catch (Exception)
                                                     {
                                                         // No file was written, so the object is not queued.
                                                         queueObject.Message = Resources.MsgQueueObjCouldNotBeQueued;
                                                         return;
                                                     }

                                                     queueObject.Message = Resources.MsgQueueObjIsQueued;
                                                 }
                                             }
                );

            return lQueueObject;
        }

        /// <summary>
        /// Performs the operation on the queued object which is due.
        /// </summary>
        /// <param name="pState"> State of the p. </param>
        private void PerformQueuedObjects(object pState)
        {
            // In-memory queues retry on their own pool thread, so the timer ignores the folder
            // when InMemory is set.
            if (InMemory)
            {
                return;
            }

            // Only ".qob" files at the top level are picked up, matching the extension added when
            // the file is saved.
            string[] lQueueObjects = Directory.GetFiles(Path.GetFullPath(QueuePath), "*.qob", SearchOption.TopDirectoryOnly);
            foreach (String lQueueObject in lQueueObjects)
            {
                string lFileName = lQueueObject;
                QueueObject<T> lqT;
                try
                {
                    lqT = ReflectionUtils.DeserializeFromXML<QueueObject<T>>(File.ReadAllText(lFileName), new List<Type>());
                }
                catch (InvalidOperationException)
                {
                    // The file holds no readable queued object.
                    lqT = null;
                }
                if (lqT == null)
                {
                    // An unreadable file is left where it is and passed over: a throw here would end
                    // the process from the timer thread, and the files after it are still processed.
                    continue;
                }

                if (lqT.CurrentAttempt < MaxAttempsToPerformOperation)
                {
                    if (lqT.IsDue())
                    {
                        try
                        {
                            // The attempt is counted before the operation runs, so the value saved
                            // after a failure also counts the failed attempt.
                            lqT.CurrentAttempt = lqT.CurrentAttempt + 1;
                            T lObjectToQueue = lqT.DataObject;
                            lObjectToQueue.PerformOperation();

                            File.Delete(lFileName);
                        }
                        catch (Exception)
                        {
                            // The failed object is rewritten with its new attempt count, but
                            // LastTimePerformed is not updated, so IsDue is measured from the
                            // first failure.
                            File.WriteAllText(lFileName, ReflectionUtils.SerializeAsXML(lqT));
                        }
                    }
                }
                else
                {
                    // The attempts are used up: the file is deleted and the object is told through
                    // FailureReporting; a throw here would end the process from the timer thread.
                    File.Delete(lFileName);
                    lqT.DataObject.FailureReporting(new QueueFailedException("Max. attempts to perform operation for object: {0} is reached.\r\n Object will be disposed".FormatString(lqT.ToString())));
                }
            }
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        private void StartTimer()
        {
            TimerCallback lPerformQueuedObjects = PerformQueuedObjects;
            // The first run is one second after start, then every cIntervallBetweenAttempts
            // milliseconds (five minutes).
            Timer = new Timer(lPerformQueuedObjects, String.Empty, 1000, cIntervallBetweenAttempts);
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageQueue{T}" /> class.
        /// </summary>
        public MessageQueue()
        {
        }
        #endregion

        private const int cIntervallBetweenAttempts = 300000;
        private const string cQueuedExtension = "qob";
        private static MessageQueue<T> m_Instance;
        private bool m_InMemory;
        private int m_MaxAttempsToPerformOperation = 10;
        private string m_QueuePath = "Queued";
        private Timer m_Timer;
    }
}
