using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Jam.Collections;
using Jam.ComponentModel;
using Jam.Data;
using Jam.Enumerators;
using Jam.Observables;
using Jam.Utils;
using Xunit;

namespace Jam.Tests
{
    public class CollectionsTests
    {
        [Serializable]
        public class Row : INotifyPropertyChanged
        {
            private string _name;
            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;
            public string Name { get => _name; set { _name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name))); } }
            public Row Parent { get; set; }
        }

        private static string TempFile(string pName)
        {
            string lDir = Path.Combine(Path.GetTempPath(), "JamD_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lDir);
            return Path.Combine(lDir, pName);
        }

        // Item changes reach the collection's listeners; the deep collection round-trips as XML.
        [Fact]
        public void CollectionsReportItemChanges()
        {
            var lItems = new ItemsChangeObservableCollection<Row>();
            var lChanged = new List<string>();
            lItems.ItemChanged += (s, e) => lChanged.Add(((Row)e.Sender).Name + ":" + e.PropertyChangedEventArgs.PropertyName);
            var lRow = new Row();
            lItems.Add(lRow);
            lRow.Name = "a";
            lItems.Remove(lRow);
            lRow.Name = "b";
            Assert.Equal(new[] { "a:Name" }, lChanged);

            var lDeep = new DeepObservableCollection<Row> { new Row { Name = "x" }, new Row { Name = "y" } };
            int lResets = 0;
            lDeep.CollectionChanged += (s, e) => { if (e.Action == NotifyCollectionChangedAction.Reset) lResets++; };
            lDeep[0].Name = "x2";
            Assert.Equal(1, lResets);
            string lPath = TempFile("rows.xml");
            lDeep.SaveAsXML(lPath);
            // A row that loading has cleared away no longer reaches the collection.
            Row lCleared = lDeep[0];
            lDeep.LoadFromXML(lPath);
            lResets = 0;
            lCleared.Name = "gone";
            Assert.Equal(0, lResets);
            var lLoaded = new DeepObservableCollection<Row>();
            lLoaded.LoadFromXML(lPath);
            Assert.Equal(new[] { "x2", "y" }, lLoaded.Select(r => r.Name));
            Assert.Equal(lPath, lLoaded.SavePath);
            Assert.False(lLoaded.IsModified);
        }

        // The observable dictionary raises one event per change; AddRange raises one for all.
        [Fact]
        public void ObservableDictionaryAndRangeCollectionRaiseEvents()
        {
            var lDictionary = new ObservableDictionary<string, int>();
            var lActions = new List<NotifyCollectionChangedAction>();
            lDictionary.CollectionChanged += (s, e) => lActions.Add(e.Action);
            lDictionary.Add("a", 1);
            lDictionary["a"] = 1;
            lDictionary["a"] = 2;
            lDictionary["b"] = 3;
            lDictionary.Remove("missing");
            lDictionary.Remove("a");
            lDictionary.Clear();
            Assert.Equal("Add,Replace,Add,Remove,Reset", string.Join(",", lActions));

            var lRange = new ObservableCollectionEx<int>();
            var lEvents = new List<NotifyCollectionChangedEventArgs>();
            lRange.CollectionChanged += (s, e) => lEvents.Add(e);
            lRange.AddRange(new[] { 1, 2, 3 });
            lRange.AddRange(new int[0]);
            Assert.Single(lEvents);
            Assert.Equal(3, lEvents[0].NewItems.Count);
            Assert.Equal(new[] { 1, 2, 3 }, lRange);
        }

        // Property sort with nulls first and "A_B" paths; dictionary to XML and back.
        [Fact]
        public void PropertyComparerAndSerializableDictionary()
        {
            var lRows = new List<Row> { new Row { Name = "b" }, new Row(), new Row { Name = "a" } };
            lRows.Sort(new PropertyComparer<Row>(TypeDescriptor.GetProperties(typeof(Row))["Name"], ListSortDirection.Ascending));
            Assert.Equal(new[] { null, "a", "b" }, lRows.Select(r => r.Name));

            var lChildren = lRows.Select(r => new Row { Parent = r }).ToList();
            lChildren.Sort(new PropertyComparer<Row>(TypeDescriptor.CreateProperty(typeof(Row), "Parent_Name", typeof(string)), ListSortDirection.Descending));
            Assert.Equal(new[] { "b", "a", null }, lChildren.Select(r => r.Parent.Name));

            var lDictionary = new SerializableDictionary<string, int> { ["one"] = 1, ["two"] = 2 };
            var lSerializer = new XmlSerializer(typeof(SerializableDictionary<string, int>));
            var lWriter = new StringWriter();
            lSerializer.Serialize(lWriter, lDictionary);
            Assert.Contains("<item>", lWriter.ToString());
            var lRead = (SerializableDictionary<string, int>)lSerializer.Deserialize(new StringReader(lWriter.ToString()));
            Assert.Equal(2, lRead["two"]);
            Assert.Equal(2, lRead.Count);
        }

        public class LocalizedOrder
        {
            [LocalizedDescription(typeof(LocalizedOrder), "Amount")]
            public decimal Amount { get; set; }
        }

        // The description attribute reads the property's text from the type's .resources
        // (Jam.Tests.LocalizedOrder.resources, key Property_Amount_Description).
        [Fact]
        public void LocalizedDescriptionReadsTheResourceText()
        {
            Assert.Equal("The amount to pay", TypeDescriptor.GetProperties(typeof(LocalizedOrder))["Amount"].Description);
            Assert.Throws<ArgumentException>(() => new LocalizedDescriptionAttribute(typeof(LocalizedOrder), "Missing"));
        }

        // Converters and list elements.
        [Fact]
        public void ConvertersAndListElements()
        {
            var lBoolean = new BooleanToStringConverter();
            Assert.Equal(true, lBoolean.ConvertFrom("TRUE"));
            Assert.Equal(false, lBoolean.ConvertFrom("yes"));

            var lMultiline = new Jam.Data.MultilineStringConverter();
            Assert.Equal("a" + Environment.NewLine + "b", lMultiline.ConvertFrom("a\u25e6b"));
            Assert.Equal("a\u25e6b", lMultiline.ConvertTo("a" + Environment.NewLine + "b", typeof(string)));

            var lElement = new IdNameDescriptionListElement<int, string, string>(1, "One", "first");
            Assert.Equal("One", lElement.ToString());
        }

        private class PathWalker : IHierarchicalEnumerator
        {
            private readonly string[] _paths;
            private int _index = -1;
            public PathWalker(params string[] pPaths) { _paths = pPaths; }
            public bool Next() => ++_index < _paths.Length;
            public object GetFullPath() => _paths[_index];
            public void Reset() => _index = -1;
        }

        // A hierarchical walker used as an IEnumerator.
        [Fact]
        public void DotNetEnumeratorWrapsAWalker()
        {
            var lWalker = new PathWalker("/a", "/a/b");
            IDotNetEnumerator lEnumerator = new DotNetEnumerator(lWalker);
            var lPaths = new List<object>();
            while (lEnumerator.MoveNext())
                lPaths.Add(lEnumerator.GetCurrent());
            Assert.Equal(new object[] { "/a", "/a/b" }, lPaths);
            Assert.Same(lWalker, lEnumerator.Current);
            lEnumerator.Reset();
            Assert.True(((IEnumerator)lEnumerator).MoveNext());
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

            // Writing it as XML holds the lock too: a key added meanwhile waits and does not break the write.
            var lProbes = new ThreadSafeDictionary<string, WriterProbe>();
            lProbes.Add("a", new WriterProbe { Target = lProbes });
            var lXml = new StringWriter();
            new XmlSerializer(lProbes.GetType()).Serialize(lXml, lProbes);
            Assert.Equal(1, lXml.ToString().Split(new[] { "<element>" }, StringSplitOptions.None).Length - 1);
            Assert.True(TestEnvironment.WaitUntil(() => lProbes.Count == 2));
        }

        // Its value is read while the dictionary is written as XML; it then adds a key from another thread.
        public class WriterProbe
        {
            [XmlIgnore] public ThreadSafeDictionary<string, WriterProbe> Target;
            public int Number
            {
                get { var lAdder = new Thread(() => Target["late"] = new WriterProbe()); lAdder.Start(); lAdder.Join(300); return 1; }
                set { }
            }
        }

        // Sort, filter, find and XML save/load of the binding list.
        [Fact]
        public void SortableBindingListSortsFiltersAndFinds()
        {
            var lList = new SortableBindingList<Row>("Name");
            lList.Add(new[] { new Row { Name = "zz" }, new Row { Name = "abc" }, new Row { Name = "mm" } });
            var lName = TypeDescriptor.GetProperties(typeof(Row))["Name"];
            ((IBindingList)lList).ApplySort(lName, ListSortDirection.Ascending);
            Assert.Equal(new[] { "abc", "mm", "zz" }, lList.Select(r => r.Name));
            Assert.Equal(2, ((IBindingList)lList).Find(lName, "Z"));
            Assert.Equal(1, ((IBindingList)lList).Find(lName, "M"));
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

            // A row added while filtered is still there once the filter is removed.
            lLoaded.Filter = "Name=abc";
            lLoaded.Add(new Row { Name = "new" });
            lLoaded.Filter = "";
            Assert.Equal(4, lLoaded.Count);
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

        // Queues a failing object: it lands in <QueuePath>/<ticks>.qob; then the queue's timer
        // (started by the next QueueObject call, first tick after one second) works the folder.
        private static string QueueToFile<T>(T pFailing, Action pBeforeTimer, T pNext) where T : IQueuedObjects
        {
            string lFolder = Path.GetDirectoryName(TempFile("x"));
            MessageQueue<T>.Instance = new MessageQueue<T> { QueuePath = lFolder, Timer = new Timer(_ => { }) };
            MessageQueue<T>.Instance.QueueObject(pFailing);
            Assert.True(TestEnvironment.WaitUntil(() => Directory.GetFiles(lFolder, "*.qob").Length == 1));
            pBeforeTimer();
            MessageQueue<T>.Instance.Timer.Dispose();
            MessageQueue<T>.Instance.Timer = null;
            MessageQueue<T>.Instance.QueueObject(pNext);
            return lFolder;
        }

        // A failed operation is saved to the queue folder and retried from there.
        [Fact]
        public void MessageQueueRetriesSavedObjects()
        {
            QueuedJob.Fail = true;
            string lFolder = QueueToFile(new QueuedJob { Id = "first" }, () => QueuedJob.Fail = false, new QueuedJob { Id = "second" });
            try
            {
                Assert.True(TestEnvironment.WaitUntil(() => Directory.GetFiles(lFolder, "*.qob").Length == 0));
                lock (QueuedJob.Performed) Assert.Equal(new[] { "first", "second" }, QueuedJob.Performed.OrderBy(s => s));
            }
            finally { MessageQueue<QueuedJob>.Instance.Timer.Dispose(); }
        }

        // A queue file that cannot be written is told in Message; an unreadable one in the folder
        // is passed over, not thrown from the timer, and the files beside it are still retried.
        [Fact]
        public void MessageQueueTellsAFailedWriteAndPassesOverAnUnreadableFile()
        {
            QueuedJob.Fail = true;
            var lUnwritable = new MessageQueue<QueuedJob> { QueuePath = Path.Combine(Path.GetDirectoryName(TempFile("x")), "missing"), Timer = new Timer(_ => { }) };
            QueueObject<QueuedJob> lLost = lUnwritable.QueueObject(new QueuedJob { Id = "lost" });
            Assert.True(TestEnvironment.WaitUntil(() => lLost.Message == Jam.Properties.Resources.MsgQueueObjCouldNotBeQueued));
            lUnwritable.Timer.Dispose();

            string lFolder = QueueToFile(new QueuedJob { Id = "beside" }, () =>
            {
                QueuedJob.Fail = false;
                File.WriteAllText(Path.Combine(MessageQueue<QueuedJob>.Instance.QueuePath, "0.qob"), "");
            }, new QueuedJob { Id = "after" });
            try
            {
                Assert.True(TestEnvironment.WaitUntil(() => Directory.GetFiles(lFolder, "*.qob").Length == 1));
                lock (QueuedJob.Performed) Assert.Contains("beside", QueuedJob.Performed);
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
                Assert.True(TestEnvironment.WaitUntil(() => { lock (DoomedJob.Reported) return DoomedJob.Reported.OfType<QueueFailedException>().Any(); }));
                Assert.True(TestEnvironment.WaitUntil(() => Directory.GetFiles(lFolder, "*.qob").Length == 0));
            }
            finally { MessageQueue<DoomedJob>.Instance.Timer.Dispose(); }
        }
    }
}
