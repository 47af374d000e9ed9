/*
 * Exercises three helpers: the change events of PList, the silent range replacement of
 * AsyncObservableCollection, and the deep copy and file round trip of XMLConvert. Item gives
 * XMLConvert a public type with a nested list, so a copy can be checked for a separate inner
 * object.
 */
using System.Collections.Generic;
using System.IO;
using ControllerLib.Business.Convert;
using ControllerLib.Business.Model;
using Xunit;

namespace Tests
{
    public class Item
    {
        public string Name { get; set; }
        public List<int> Values { get; set; }
    }

    public class ConvertTests
    {
        [Fact]
        public void PListRaisesItsEventsWithTheIndexesItsCodeGives()
        {
            var list = new PList<Item>();
            var inserts = new List<int>();
            var deletes = new List<int>();
            int clears = 0, deleteAlls = 0;
            list.OnInsert += (s, e) => inserts.Add(e.Index);
            list.OnDelete += (s, e) => deletes.Add(e.Index);
            list.OnClear += (s, e) => clears++;
            list.OnDeleteALL += (s, e) => deleteAlls++;

            Item a = new Item(), b = new Item(), c = new Item();
            list.Add(a);
            list.AddRange(new[] { b, c });
            list.Insert(0, new Item());
            // Add, AddRange and Insert report the index each item lands at: a at 0, b and c at 1
            // and 2, and the new front item at 0.
            Assert.Equal(new[] { 0, 1, 2, 0 }, inserts);

            // Removing an item that is not in the list still raises OnDelete, with index -1. The
            // list is then [new, a, b, c]; RemoveRange(1, 2) drops a and b, leaving c at 1, and is
            // reported as two deletes at index 1.
            list.Remove(new Item());
            list.RemoveRange(1, 2);
            Assert.Equal(new[] { -1, 1, 1 }, deletes);
            Assert.Same(c, list[1]);

            // RemoveAll returns the number removed (1); Clear is then expected to raise
            // OnDeleteALL and OnClear once each.
            Assert.Equal(1, list.RemoveAll(i => i == c));
            list.Clear();
            Assert.Equal(1, deleteAlls);
            Assert.Equal(1, clears);
            Assert.Empty(list);
        }

        [Fact]
        public void AsyncCollectionRangeAddWithoutRefreshReplacesTheItemsSilently()
        {
            var collection = new AsyncObservableCollection<RubberFormulaDetailModel>();
            int changes = 0;
            collection.CollectionChanged += (s, e) => changes++;
            // The second call replaces the items and does not append: only last remains, and
            // neither call raises CollectionChanged.
            collection.AddRangeNoRefresh(new[] { new RubberFormulaDetailModel(), new RubberFormulaDetailModel() });
            var last = new RubberFormulaDetailModel();
            collection.AddRangeNoRefresh(new[] { last });
            Assert.Same(last, Assert.Single(collection));
            Assert.Equal(0, changes);
        }

        [Fact]
        public void XmlDeepCopyAndFileRoundTripGiveEqualSeparateObjects()
        {
            var item = new Item { Name = "NR-1", Values = new List<int> { 1, 2 } };
            // A separate Values list shows the copy is deep, not a member-wise clone.
            var copy = XMLConvert.DeepCopy(item);
            Assert.NotSame(item, copy);
            Assert.NotSame(item.Values, copy.Values);
            Assert.Equal(item.Name, copy.Name);
            Assert.Equal(item.Values, copy.Values);

            string path = Path.GetTempFileName();
            try
            {
                // Writes the item to the temp file as XML and reads it back as a new Item.
                XMLConvert.ClassConvertXMLFile(item, path);
                var read = XMLConvert.XMLFileConvertClass<Item>(path);
                Assert.Equal("NR-1", read.Name);
                Assert.Equal(item.Values, read.Values);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
