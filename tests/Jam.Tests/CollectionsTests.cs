using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Jam.Collections;
using Jam.ComponentModel;
using Jam.Data;
using Jam.Enumerators;
using Jam.Observables;
using Jam.Utils;
using Xunit;

namespace Jam.Tests
{
    public partial class CollectionsTests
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

        // D5: item changes reach the collection's listeners.
        [Fact]
        public void ItemsChangeCollectionReportsItemChanges()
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
        }

        // D6: the observable dictionary raises one event per change; AddRange raises one for all.
        [Fact]
        public void ObservableDictionaryAndRangeCollectionRaiseEvents()
        {
            var lDictionary = new ObservableDictionary<string, int>();
            var lActions = new List<NotifyCollectionChangedAction>();
            lDictionary.CollectionChanged += (s, e) => lActions.Add(e.Action);
            lDictionary.Add("a", 1);
            lDictionary["a"] = 1;
            lDictionary["a"] = 2;
            lDictionary.Remove("missing");
            lDictionary.Remove("a");
            lDictionary.Clear();
            Assert.Equal("Add,Replace,Remove", string.Join(",", lActions));

            var lRange = new ObservableCollectionEx<int>();
            var lEvents = new List<NotifyCollectionChangedEventArgs>();
            lRange.CollectionChanged += (s, e) => lEvents.Add(e);
            lRange.AddRange(new[] { 1, 2, 3 });
            lRange.AddRange(new int[0]);
            Assert.Single(lEvents);
            Assert.Equal(3, lEvents[0].NewItems.Count);
            Assert.Equal(new[] { 1, 2, 3 }, lRange);
        }

        // D7: property sort with nulls first and "A_B" paths.
        [Fact]
        public void PropertyComparerSortsByPathsWithNullsFirst()
        {
            var lRows = new List<Row> { new Row { Name = "b" }, new Row(), new Row { Name = "a" } };
            lRows.Sort(new PropertyComparer<Row>(TypeDescriptor.GetProperties(typeof(Row))["Name"], ListSortDirection.Ascending));
            Assert.Equal(new[] { null, "a", "b" }, lRows.Select(r => r.Name));

            var lChildren = lRows.Select(r => new Row { Parent = r }).ToList();
            lChildren.Sort(new PropertyComparer<Row>(TypeDescriptor.CreateProperty(typeof(Row), "Parent_Name", typeof(string)), ListSortDirection.Descending));
            Assert.Equal(new[] { "b", "a", null }, lChildren.Select(r => r.Parent.Name));
        }

        // D10: converters and list elements.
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

        // D11: a hierarchical walker used as an IEnumerator.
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
    }
}
