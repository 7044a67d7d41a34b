/*
 * xUnit tests for the Foundation containers: transactioned sets, multisets and four ordered set
 * implementations, read sets and their conversion views, merging enumerators, extended and
 * inheriting dictionaries, a heap and two priority queues, transaction undo and change events,
 * reference counting and an event wrapper. Each test builds its objects inside the test and checks
 * them only through the public members it calls. The ordered set checks run one body over every
 * implementation, so all of them must give the same order, index and exception results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.PriorityQueue;
using torneTec.Common.Foundation.BasicDataStructures.ReadSet;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;
using Xunit;

namespace Foundation.Tests
{
    public class ContainerTests
    {
        /// <summary>
        /// Builds new, empty instances on each call, so a test that loops over them never sees
        /// items another loop or test added.
        /// </summary>
        static IOrderedSet<string>[] OrderedSets()
        {
            return new IOrderedSet<string>[] { new OrderedSetListBased<string>(), new OrderedSetLinkedListBased<string>(),
                new OrderedSetDictionaryBased<string>(), new OrderedSetDictionaryListBased<string>() };
        }

        [Fact]
        public void SetsAndOrderedSets()
        {
            // Adding 3, 1, 3 keeps a single 3, so once 1 is removed the array is exactly [3].
            var set = new TransactionedSet<int>();
            set.Add(new[] { 3, 1, 3 });
            set.Remove(1);
            Assert.Equal(new[] { 3 }, set.ToArray());
            var multi = new MultiSet<string>();
            // Two adds and one remove leave one "a" counted, so IsIn stays true until the second
            // remove.
            multi.Add("a"); multi.Add("a"); multi.Remove("a");
            Assert.True(multi.IsIn("a"));
            multi.Remove("a");
            Assert.False(multi.IsIn("a"));
            foreach (IOrderedSet<string> os in OrderedSets())
            {
                // Trace: Add b gives [b], Add a gives [b, a], the repeated b changes nothing,
                // Insert(0, c) gives [c, b, a], so "a" sits at index 2.
                os.Add("b"); os.Add("a"); os.Add("b"); os.Insert(0, "c");
                Assert.Equal(new[] { "c", "b", "a" }, os.ToArray());
                Assert.Equal(2, os.IndexOf("a"));
            }
        }

        [Fact]
        public void OrderedSetsRejectIndexPastEnd()
        {
            foreach (IOrderedSet<string> os in OrderedSets())
            {
                os.Add("x"); os.Add("y"); os.Add("z");
                Assert.Equal("z", os.GetAt(2));
                // Index 3 is one past the last of three items and must throw
                // ArgumentOutOfRangeException exactly, while the inserts after "w", which is not
                // in the set, may throw any ArgumentException subtype.
                Assert.Throws<ArgumentOutOfRangeException>(() => os.GetAt(3));
                Assert.ThrowsAny<ArgumentException>(() => os.InsertAfter("w", "v"));
                Assert.ThrowsAny<ArgumentException>(() => os.InsertRangeAfter("w", new[] { "v" }));
                // The failed inserts must leave the set as it was.
                Assert.Equal(new[] { "x", "y", "z" }, os.ToArray());
            }
        }

        [Fact]
        public void OrderedSetsTreatRepeatsInOtherAsOne()
        {
            foreach (IOrderedSet<string> os in OrderedSets())
            {
                os.Add("a"); os.Add("b");
                // [a, a] counts as {a}, which lacks b, so the sets differ.
                Assert.False(os.SetEquals(new[] { "a", "a" }));
                // The second "c" must not take back the first: c is added once, giving a, b, c.
                os.SymmetricExceptWith(new[] { "c", "c" });
                Assert.Equal(new[] { "a", "b", "c" }, os.ToArray());
            }
        }

        [Fact]
        public void OrderedSetsMatchItemsByTheirComparer()
        {
            // Only these two implementations are built with a comparer here, so only they are
            // checked against case-insensitive matching.
            foreach (IOrderedSet<string> os in new IOrderedSet<string>[] { new OrderedSetListBased<string>(StringComparer.OrdinalIgnoreCase),
                new OrderedSetLinkedListBased<string>(StringComparer.OrdinalIgnoreCase) })
            {
                os.Add("a"); os.Add("b"); os.Add("c");
                // "A" and "B" match the stored "a" and "b", which keep their lowercase spelling,
                // so Remove("B") finds "b" and returns true, leaving [a].
                os.IntersectWith(new[] { "A", "B" });
                Assert.True(os.Remove("B"));
                Assert.Equal(new[] { "a" }, os.ToArray());
            }
        }

        [Fact]
        public void ReadSetsEnumerablesAndStopwatch()
        {
            // Opening and closing the scope over an empty OneOfReadSet must simply not throw.
            using (new ReadTransactionScope(new OneOfReadSet<int>())) { }
            var s2 = new Set<int>();
            // The view is built over one set and then switched to s2 through BaseSet, so the
            // single Changed counted below has to come from s2. Values convert from int to string
            // always, and back only when the text parses.
            var converted = new ConversionReadSet<string, int>(new Set<int>(), (out string t, int r) => { t = r.ToString(); return true; },
                (out int r, string t) => int.TryParse(t, out r)) { BaseSet = s2 };
            int heard = 0;
            converted.Changed += (s, e) => heard++;
            s2.BeginTransaction(false);
            s2.Add(1);
            s2.EndTransaction();
            Assert.Equal(1, heard);
            // The forward converter accepts only values above 1, and s2 holds just 1, so this view
            // is empty.
            Assert.True(new ConversionReadSet<string, int>(s2, (out string t, int r) => { t = r.ToString(); return r > 1; }, null).IsEmpty);
            var outer = new torneTec.Common.Foundation.BasicDataStructures.Enumerator.EnumeratorOne<IEnumerable<int>>(new[] { 1, 1 });
            int disposed = 0;
            outer.DisposeEvent += (s, e) => disposed++;
            // The source yields 1 twice; with the default comparer the merge gives it once, so the
            // first MoveNext is true and the second false. Disposing the merge disposes the source
            // exactly once.
            using (var merged = new torneTec.Common.Foundation.BasicDataStructures.Enumerator.MergeEnumerables<int>(EqualityComparer<int>.Default, outer))
                Assert.True(merged.MoveNext() && !merged.MoveNext());
            Assert.Equal(1, disposed);
            // Only the first two of four items are written, then the separator and the "..."
            // marker.
            Assert.Equal("a,b,...", new[] { "a", "b", "c", "d" }.ToStringMax(",", 2, "..."));
            var watch = new StopwatchExtended("w");
            watch.Start();
            // Assert.Throws needs the exact Exception type, so the second Start must throw a plain
            // Exception with this message, not a subtype.
            Assert.Equal("Measuring time already started", Assert.Throws<Exception>(() => watch.Start()).Message);
            watch.Stop();
            Assert.Equal("Currently not measuring", Assert.Throws<Exception>(() => watch.Stop()).Message);
        }

        [Fact]
        public void Dictionaries()
        {
            // "x" was set to 7 and is returned as set. "abc" was never set, so it gets its length,
            // 3, and is kept afterwards, which ContainsKey confirms.
            var ext = new ExtendedDictionary<string, int>(null, s => s.Length, true);
            ext["x"] = 7;
            Assert.Equal(7, ext["x"]);
            Assert.Equal(3, ext["abc"]);
            Assert.True(ext.ContainsKey("abc"));
            // "abc" is longer than one character, so it is dropped from the cache.
            ext.RemoveCacheValuesIf(k => k.Length > 1);
            Assert.False(ext.ContainsKey("abc"));
            var biDir = new ExtendedDictionaryBiDir<string, int>();
            biDir.Set("a", 1); biDir.Set("b", 1);
            // Both keys map to 1, so Reverse(1) yields both. They are sorted because the test does
            // not fix their order.
            Assert.Equal(new[] { "a", "b" }, biDir.Reverse(1).OrderBy(s => s).ToArray());
            var inj = new ExtendedDictionaryInjective<string, int>();
            inj.Set("a", 1);
            Assert.Equal("a", inj.Reverse(1));
            var inherit = new InheritDictionary<string, int>();
            // The empty key sequence holds 1. For [a, b] both it and [a] fit, and the longer [a]
            // wins with 2. For [z] only the empty sequence fits, giving 1.
            inherit.Add(new string[0], 1);
            inherit.Add(new[] { "a" }, 2);
            Assert.Equal(2, inherit.Apply(new[] { "a", "b" }));
            Assert.Equal(1, inherit.Apply(new[] { "z" }));
        }

        [Fact]
        public void HeapAndPriorityQueues()
        {
            var heap = new Heap<int>();
            heap.Add(new[] { 5, 9, 1, 7 });
            var taken = new List<int>();
            // There are four items, but the loop adds only while Get returns true and the last
            // item is added after it. So Get is expected to hand out 9 in the same call that
            // returns false, meaning its result tells whether items remain.
            int t;
            while (heap.Get(out t)) taken.Add(t);
            taken.Add(t);
            Assert.Equal(new[] { 1, 5, 7, 9 }, taken);
            var queue = new QueuePriorityQueue<string>();
            queue.Add(new[] { "a", "b" });
            // The first item added comes out first.
            Assert.Equal("a", queue.RemoveTop());
            var stacked = new StackedPriorityQueue<string>(s => s.StartsWith("!"));
            stacked.Add(new[] { "a", "!b", "c" });
            // "!b" matches the predicate and comes out first. The others keep their order of
            // adding, a then c.
            Assert.Equal(new[] { "!b", "a", "c" }, new[] { stacked.RemoveTop(), stacked.RemoveTop(), stacked.RemoveTop() });
        }

        [Fact]
        public void UndoAndRedoOfRecordedChanges()
        {
            var set = new Set<int>();
            set.Add(1);
            // true makes the transaction record its changes: the repeated Add(2) does nothing, and
            // the net change is remove 1, add 2.
            set.BeginTransaction(true);
            set.Add(2); set.Remove(1); set.Add(2);
            IUndo undo = set.EndTransaction();
            Assert.Equal(new[] { 2 }, set.ToArray());
            // Undo restores [1], and Redo brings back [2].
            undo.Undo();
            Assert.Equal(new[] { 1 }, set.ToArray());
            undo.Redo();
            Assert.Equal(new[] { 2 }, set.ToArray());
            set.BeginTransaction(false);
            // A transaction begun with false records nothing, so EndTransaction returns null.
            Assert.Null(set.EndTransaction());
        }

        [Fact]
        public void ChangedRaisedOncePerTransaction()
        {
            var set = new Set<int>();
            int raised = 0;
            VoidFunctor<IReadSet<int>, ReadSetChangedEventArgs<int>> handler = (s, e) => raised++;
            set.Changed += handler;
            set.BeginTransaction(false);
            // Three adds in one transaction must raise Changed once, not three times.
            set.Add(new[] { 1, 2, 3 });
            set.EndTransaction();
            Assert.Equal(1, raised);
            set.Changed -= handler;
            // After the handler is removed, a further transaction must leave the count at 1.
            set.BeginTransaction(false);
            set.EndTransaction();
            Assert.Equal(1, raised);
        }

        [Fact]
        public void ReferenceCountingDisposesWithLastReference()
        {
            var shared = new DisposableBase();
            int disposed = 0;
            shared.DisposeEvent += (s, e) => disposed++;
            DisposableBase field = null;
            // Storing shared into the empty field takes a reference. Dropping one with
            // DecrementRefCounterNoFree, and then a paired increment and decrement, must not
            // dispose it.
            DisposableBase.ReplaceAndReferenceCount(ref field, shared);
            shared.DecrementRefCounterNoFree();
            Assert.Equal(0, disposed);
            DisposableBase.IncrementRefCounter(shared);
            DisposableBase.DecrementRefCounter(shared);
            Assert.Equal(0, disposed);
            // Replacing the field with null releases the last reference: DisposeEvent fires once
            // and the field becomes null.
            DisposableBase.ReplaceAndReferenceCount(ref field, null);
            Assert.Equal(1, disposed);
            Assert.Null(field);
            // A second Dispose must not raise DisposeEvent again.
            shared.Dispose();
            Assert.Equal(1, disposed);
            // Decrementing an object that is not a DisposableBase must not throw.
            DisposableBase.DecrementRefCounter(new object());
        }

        [Fact]
        public void EventWrapperConnectsWhileHandlersListen()
        {
            var wrapper = new EventWrapper<object, EventArgs>();
            var log = new List<string>();
            // The connect functor is expected when the first handler arrives and unconnect when
            // the last one leaves. Each runs once here, around the two handler calls.
            wrapper.SetConnectFunctors(o => log.Add("connect"), o => log.Add("unconnect"));
            VoidFunctor<object, EventArgs> h1 = (s, e) => log.Add("h1"), h2 = (s, e) => log.Add("h2");
            wrapper.Event += h1;
            wrapper.Event += h2;
            wrapper.RaiseEvent(this, EventArgs.Empty);
            wrapper.Event -= h1;
            wrapper.Event -= h2;
            Assert.Equal(new[] { "connect", "h1", "h2", "unconnect" }, log);
            Assert.False(wrapper.HasEventHandlers);
            // With IgnoreEventHandlers set, the added handler is not called, so the log keeps its
            // 4 entries.
            var ignoring = new EventWrapper<object, EventArgs> { IgnoreEventHandlers = true };
            ignoring.Event += h1;
            ignoring.RaiseEvent(this, EventArgs.Empty);
            Assert.Equal(4, log.Count);
        }
    }
}
