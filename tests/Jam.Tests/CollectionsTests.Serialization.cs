using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Jam.Collections;
using Jam.ComponentModel;
using Jam.Observables;
using Xunit;

namespace Jam.Tests
{
    // The tests of the classes that serialize through ReflectionUtils, which comes into the build
    // with GAPS M (Jam.Tests.csproj leaves this file out until then).
    public partial class CollectionsTests
    {
        private static string TempFile(string pName)
        {
            string lDir = Path.Combine(Path.GetTempPath(), "JamD_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lDir);
            return Path.Combine(lDir, pName);
        }

        // D5: a change inside an item resets the deep collection; it round-trips as XML.
        [Fact]
        public void DeepObservableCollectionResetsAndRoundTrips()
        {
            var lDeep = new DeepObservableCollection<Row> { new Row { Name = "x" }, new Row { Name = "y" } };
            int lResets = 0;
            lDeep.CollectionChanged += (s, e) => { if (e.Action == NotifyCollectionChangedAction.Reset) lResets++; };
            lDeep[0].Name = "x2";
            Assert.Equal(1, lResets);
            string lPath = TempFile("rows.xml");
            lDeep.SaveAsXML(lPath);
            var lLoaded = new DeepObservableCollection<Row>();
            lLoaded.LoadFromXML(lPath);
            Assert.Equal(new[] { "x2", "y" }, lLoaded.Select(r => r.Name));
            Assert.Equal(lPath, lLoaded.SavePath);
            Assert.False(lLoaded.IsModified);
        }

        // D7: the serializable dictionary to XML <item> elements and back.
        [Fact]
        public void SerializableDictionaryRoundTripsAsXml()
        {
            var lDictionary = new SerializableDictionary<string, int> { ["one"] = 1, ["two"] = 2 };
            var lSerializer = new XmlSerializer(typeof(SerializableDictionary<string, int>));
            var lWriter = new StringWriter();
            lSerializer.Serialize(lWriter, lDictionary);
            Assert.Contains("<item>", lWriter.ToString());
            var lRead = (SerializableDictionary<string, int>)lSerializer.Deserialize(new StringReader(lWriter.ToString()));
            Assert.Equal(2, lRead["two"]);
            Assert.Equal(2, lRead.Count);
        }

        // A writer waits while an enumeration of the thread-safe dictionary holds its read lock.
        [Fact]
        public void ThreadSafeDictionaryEnumerationHoldsTheDictionaryLock()
        {
            var lDictionary = new ThreadSafeDictionary<string, int>();
            lDictionary.Add("a", 1);
            Thread lWriter;
            using (var lEnumerator = ((IEnumerable<KeyValuePair<string, int>>)lDictionary).GetEnumerator())
            {
                Assert.True(lEnumerator.MoveNext());
                lWriter = new Thread(() => lDictionary["b"] = 2);
                lWriter.Start();
                Assert.False(lWriter.Join(300));
                Assert.False(lEnumerator.MoveNext());
            }
            Assert.True(lWriter.Join(5000));
            Assert.Equal(2, lDictionary["b"]);
        }

        // D8: sort, filter, find and XML save/load of the binding list.
        [Fact]
        public void SortableBindingListSortsFiltersAndFinds()
        {
            var lList = new SortableBindingList<Row>("Name");
            lList.Add(new[] { new Row { Name = "zz" }, new Row { Name = "abc" }, new Row { Name = "mm" } });
            var lName = TypeDescriptor.GetProperties(typeof(Row))["Name"];
            ((IBindingList)lList).ApplySort(lName, ListSortDirection.Ascending);
            Assert.Equal(new[] { "abc", "mm", "zz" }, lList.Select(r => r.Name));
            Assert.Equal(2, ((IBindingList)lList).Find(lName, "Z"));
            Assert.Same(lList[1], lList.IndexDictionary["mm"]);

            string lPath = TempFile("list.xml");
            lList.SaveAsXML(lPath);

            lList.Filter = "Name=abc";
            Assert.Equal(new[] { "abc" }, lList.Select(r => r.Name));
            lList.Filter = "";
            Assert.Equal(3, lList.Count);
            Assert.Throws<InvalidArgumentException>(() => lList.Filter = "Name");

            var lLoaded = new SortableBindingList<Row>();
            lLoaded.LoadFromXML(lPath);
            Assert.Equal(new[] { "abc", "mm", "zz" }, lLoaded.Select(r => r.Name));
        }


        public class QueuedJob : IQueuedObjects
        {
            public static volatile bool Fail;
            public static readonly List<string> Performed = new List<string>();
            public string Id { get; set; }
            public void PerformOperation()
            {
                if (Fail) throw new IOException("offline");
                lock (Performed) Performed.Add(Id);
            }
            public void FailureReporting(Exception pException) { }
        }

        public class DoomedJob : IQueuedObjects
        {
            public static readonly List<Exception> Reported = new List<Exception>();
            public string Id { get; set; }
            public void PerformOperation() { if (Id == "doomed") throw new IOException("offline"); }
            public void FailureReporting(Exception pException) { lock (Reported) Reported.Add(pException); }
        }

        private static bool WaitFor(Func<bool> pCondition)
        {
            for (int i = 0; i < 200 && !pCondition(); i++)
                Thread.Sleep(50);
            return pCondition();
        }

        // Queues a failing object: it lands in <QueuePath>/<ticks>.qob; then the queue's timer
        // (started by the next QueueObject call, first tick after one second) works the folder.
        private static string QueueToFile<T>(T pFailing, Action pBeforeTimer, T pNext) where T : IQueuedObjects
        {
            string lFolder = Path.GetDirectoryName(TempFile("x"));
            MessageQueue<T>.Instance = new MessageQueue<T> { QueuePath = lFolder, Timer = new Timer(_ => { }) };
            MessageQueue<T>.Instance.QueueObject(pFailing);
            Assert.True(WaitFor(() => Directory.GetFiles(lFolder, "*.qob").Length == 1));
            pBeforeTimer();
            MessageQueue<T>.Instance.Timer.Dispose();
            MessageQueue<T>.Instance.Timer = null;
            MessageQueue<T>.Instance.QueueObject(pNext);
            return lFolder;
        }

        // D12: a failed operation is saved to the queue folder and retried from there.
        [Fact]
        public void MessageQueueRetriesSavedObjects()
        {
            QueuedJob.Fail = true;
            string lFolder = QueueToFile(new QueuedJob { Id = "first" }, () => QueuedJob.Fail = false, new QueuedJob { Id = "second" });
            try
            {
                Assert.True(WaitFor(() => Directory.GetFiles(lFolder, "*.qob").Length == 0));
                lock (QueuedJob.Performed) Assert.Equal(new[] { "first", "second" }, QueuedJob.Performed.OrderBy(s => s));
            }
            finally { MessageQueue<QueuedJob>.Instance.Timer.Dispose(); }
        }

        // An object whose attempts are used up is deleted and reported, not thrown from the timer.
        [Fact]
        public void MessageQueueGivesUpAfterMaxAttempts()
        {
            string lFolder = QueueToFile(new DoomedJob { Id = "doomed" }, () => MessageQueue<DoomedJob>.Instance.MaxAttempsToPerformOperation = 0, new DoomedJob { Id = "next" });
            try
            {
                Assert.True(WaitFor(() => { lock (DoomedJob.Reported) return DoomedJob.Reported.OfType<QueueFailedException>().Any(); }));
                Assert.True(WaitFor(() => Directory.GetFiles(lFolder, "*.qob").Length == 0));
            }
            finally { MessageQueue<DoomedJob>.Instance.Timer.Dispose(); }
        }
    }
}
