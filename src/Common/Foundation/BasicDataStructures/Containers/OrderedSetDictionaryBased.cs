using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    /// <summary>
    /// Implements a <see cref="ISet{T}"/> (collection of non-ordered, unique 
    /// items) that stores the order of the items separately and allows accessing
    /// items by its index.
    ///
    /// This classes uses a double-linked list for better performance when 
    /// inserting, or removing items in arbitrary positions. In fact, the
    /// class's performance is as follows:
    ///
    ///                        Worst-Case,<para />
    /// Operation              Time-Complexity<para />
    /// -------------------    -------------------------------------<para />
    /// (1) Indexer-Register   both linear: O(log n) [1] and O(n) [2]<para />
    /// (2) Contains           O(1)<para />
    /// (3) CopyTo             both O(n)<para />
    /// (4/5) Add(Range)       both O(1)<para />
    /// (6/7) Insert(Range)    both O(n)<para />
    /// (8) Remove             both O(1)<para />
    /// (9) RemoveRange        O(n)<para />
    /// (10) Clear             both O(1)<para />
    /// (11) Indexer-Get       O(n)<para />
    /// FOOT1: unindexed requires O(log n) because of hashing<para />
    /// FOOT2: indexed requires O(n) in case of indexed because dictionary 
    ///  doesn´t provide an indexer function.<para />
    /// </summary>
    [ComVisible(false)]
    public class OrderedSetDictionaryBased<T> : IOrderedSet<T>
    {
        private const string IndexTooBig = "Index exceeds collection size.";
        private const string IndexTooSmall = "Index must not be less than zero.";
        private const string NotAMember = "Item is not a collection member.";
        /// <summary>
        /// Keys map to their chain node, so membership and node lookup take one hash probe and
        /// never walk the chain.
        /// </summary>
        private readonly IDictionary<T, Item> map;
        /// <summary>
        /// Bumped by every change that succeeds. Enumerators compare it to the value they captured
        /// to detect changes during a walk.
        /// </summary>
        private int version;
        /// <summary>
        /// Head and tail are both null exactly when the set is empty. Every add, insert and remove
        /// keeps that rule.
        /// </summary>
        private Item head;
        private Item tail;

        /// <summary>Initializes a new instance of the <see cref="OrderedSetDictionaryBased{T}"/> class that is empty and uses the default equality comparer.</summary>
        public OrderedSetDictionaryBased(IEqualityComparer<T> comparer = null)
        {
            if (comparer == null)
            {
                comparer = EqualityComparer<T>.Default;
            }

            this.map = new Dictionary<T, Item>(comparer);
        }

        /// <summary>Initializes a new instance of the <see cref="OrderedSetDictionaryBased{T}"/> class that contains elements copied from the specified collection and uses the specified equality comparer.</summary>
        public OrderedSetDictionaryBased(IEnumerable<T> collection, IEqualityComparer<T> comparer = null)
            : this(comparer) =>
            this.AddRange(collection
                          ?? throw new ArgumentException(nameof(collection)));

        /// <summary>Gets the number of items contained in the <see cref="OrderedSetDictionaryBased{T}"/>.</summary>
        public int Count => this.map.Count;

        /// <summary>Gets a value indicating whether the collection is read-only.</summary>
        public bool IsReadOnly { get; } = false;

        /// <summary>(1) Gets the index of the item in the set (indexOf).</summary>
        /// <param name="item">The item to get the index for.</param>
        /// <returns>The zero-based index of the value, or <c>-1</c> if <paramref name="item"/> is not found in the collection.</returns>
        public int IndexOf(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // An empty chain means the map is empty too, so the lookup is skipped.
            if (this.head == null)
            {
                return -1;
            }

            // Index is not stored on the node. It is recomputed by walking predecessors, so this
            // costs O(position) and not O(1).
            return this.map.TryGetValue(item, out Item value) ? value.Index : -1;
        }

        /// <summary>(1) Gets the <typeparamref name="T"/> item at the given <see cref="index" />.</summary>
        /// <param name="index">The zero-based index of the item.</param>
        /// <returns>The item, stored at the given index.</returns>
        public T GetAt(int index)
        {
            // Checks 0 <= index < Count before walking. Without it, FromIndex would dereference a
            // null link.
            this.AssertValidIndex(index);
            var item = this.FromIndex(index);
            return item.Payload;
        }

        /// <summary>(2) Determines whether the <see cref="IOrderedSet{T}" /> contains a specific value.</summary>
        /// <inheritdoc cref="CopyTo" />
        public bool Contains(T item) => item != null
                                     && this.map.ContainsKey(item);

        /// <summary>(3) Copies the elements of the <see cref="ICollection{T}" /> to an array, starting at the specified array index.</summary>
        /// <param name="array">The one-dimensional <see cref="Array" /> that is the destination of the elements copied from <see
        /// cref="ICollection{T}" /> The <see cref="Array" /> must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array" /> at which copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // A negative or oversized arrayIndex is not rejected here. It only fails later when
            // the array is written.
            if (array.Length - arrayIndex < this.Count)
            {
                const string Message = "The number of elements in the source is greater than the available space from array index to the end of the destination array.";
                throw new ArgumentException(Message);
            }

            // Copies in insertion order through the enumerator, so a change during the copy
            // throws.
            foreach (var item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        /// <summary>(4) Adds the specified item to the set.</summary>
        /// <param name="item">The item to add to the set.</param>
        /// <returns>true if the item is added to the set; false if the item is already in the set.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="item"/> is <c>null</c>.</exception>
        public bool Add(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Duplicates are ignored with false rather than an exception, as ISet<T>.Add requires.
            if (this.map.ContainsKey(item))
            {
                return false;
            }

            var newItem = new Item(item);
            // First item: it becomes both head and tail (tail is set below).
            if (this.head == null)
            {
                this.head = newItem;
            }
            else
            {
                // Links both directions before tail moves. Otherwise the old tail would be lost.
                newItem.Predecessor = this.tail;
                this.tail.Successor = newItem;
            }

            this.tail = newItem;

            // The map entry is added only after linking, so the map and the chain agree once the
            // call returns.
            this.map.Add(item, newItem);
            // Version changes only when an item was actually added, so a duplicate add leaves open
            // enumerators valid.
            ++this.version;
            return true;
        }

        /// <summary>(5) Adds the specified items to the set.</summary>
        /// <param name="items">The item to add to the set.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="items"/> is <c>null</c>.</exception>
        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // Builds a detached chain of the new items and registers them in the map. Duplicates,
            // both already present and repeated within items, are skipped.
            this.CreateListAndAddToMap(items, out var anItem, out var lastItem);

            // Nothing new was added, so the version stays unchanged and enumerators remain valid.
            if (anItem == null)
            {
                return;
            }

            if (this.head == null)
            {
                this.head = anItem;
                this.tail = lastItem;
            }
            else
            {
                // Splices the whole detached chain after the current tail in one step, so the cost
                // does not depend on the existing size.
                this.tail.Successor = anItem;
                anItem.Predecessor = this.tail;
                this.tail = lastItem;
            }

            ++this.version;
        }

        /// <inheritdoc cref="ICollection{T}.Add"/>
        void ICollection<T>.Add(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            this.Add(item);
        }

        /// <summary>(6) Insert the specified item at the given index. If the <paramref name="item" /> is already there, nothing happens.</summary>
        /// <inheritdoc cref="CopyToIndex" />
        public bool Insert(int index, T item)
        {
            // Index == Count means append, so it goes through Add with its null and duplicate
            // handling.
            if (index == this.Count)
            {
                return this.Add(item);
            }

            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (this.map.ContainsKey(item))
            {
                return false;
            }

            var newItem = new Item(item);
            // Index 0 on an empty set is accepted, because the chain is started directly.
            if (index == 0)
            {
                if (this.head == null)
                {
                    this.head = newItem;
                    this.tail = newItem;
                }
                else
                {
                    this.AssertValidIndex(index);
                    newItem.Successor = this.head;

                    this.head.Predecessor = newItem;
                    this.head = newItem;
                }
            }
            else
            {
                this.AssertValidIndex(index);
                // FromIndex returns the node currently at index. The new node goes in front of it
                // and takes over that position.
                var before = this.FromIndex(index);
                // Index > 0 guarantees a predecessor, so the link below is never null.
                var after = before.Predecessor;

                // All four links are set before the map entry is added. Predecessor and successor
                // must point at each other's new neighbour.
                newItem.Predecessor = after;
                newItem.Successor = before;
                before.Predecessor = newItem;
                after.Successor = newItem;
            }

            // Node positions are derived from links, so nothing else needs renumbering after the
            // insert.
            this.map.Add(item, newItem);
            ++this.version;
            return true;
        }

        /// <summary>Insert the specified items at the given index.</summary>
        /// <inheritdoc cref="CopyToIndex" />
        public void InsertRange(int index, IEnumerable<T> items)
        {
            // Index may equal Count, meaning append. Anything beyond that throws.
            if (index > this.map.Count)
            {
                throw new ArgumentOutOfRangeException(IndexTooBig);
            }

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(IndexTooSmall);
            }

            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (index == this.map.Count)
            {
                this.AddRange(items);
                return;
            }

            // Resolves the neighbour before the new items enter the map. Count grows during
            // CreateListAndAddToMap, which would shift the head/tail choice in FromIndex.
            var neighbor = this.head != null
                           ? this.FromIndex(index) : null;

            // A null predecessor means the block becomes the new head in InsertList.
            var before = neighbor?.Predecessor;

            // The new items are already in the map at this point, so the splice below must follow.
            this.CreateListAndAddToMap(items, out var anItem, out var lastItem);

            if (anItem == null)
            {
                return;
            }

            // Places the detached block between before and neighbour, and bumps the version.
            this.InsertList(before, neighbor, anItem, lastItem);
        }

        /// <summary>Inserts an item before the given position.</summary>
        /// <param name="item">item after a new value will be inserted.</param>
        /// <param name="newValue">value to insert.</param>
        /// <returns>True if a new <see cref="newValue" /> item was inserted. False if not, e. g. because a duplicate already exists.</returns>
        public bool InsertBefore(T item, T newValue)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            T clashedItem = newValue;
            // A value already present returns false without checking item membership. Duplicate
            // detection runs first.
            if (this.map.ContainsKey(clashedItem))
            {
                return false;
            }

            if (!this.map.TryGetValue(item, out Item content))
            {
                throw new ArgumentException(NotAMember);
            }

            // A null predecessor makes the new node the head inside InsertList.
            this.Insert(content.Predecessor, content, newValue);

            return true;
        }

        /// <summary>Inserts an item before the given position.</summary>
        /// <param name="item">item after a new value will be inserted.</param>
        /// <param name="items">values to insert.</param>
        public void InsertRangeBefore(T item, IEnumerable<T> items)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (!this.map.TryGetValue(item, out Item content))
            {
                throw new ArgumentException(NotAMember);
            }

            // Items are added to the map before splicing. Within items, the first occurrence of a
            // value wins.
            this.CreateListAndAddToMap(items, out var anItem, out var lastItem);

            if (anItem == null)
            {
                return;
            }

            // Inserting in front of the anchor keeps the anchor's relative order after the block.
            this.InsertList(content.Predecessor, content, anItem, lastItem);
        }

        /// <summary>Inserts an item before the given position.</summary>
        /// <param name="item">item after a new value will be inserted.</param>
        /// <param name="items">values to insert.</param>
        public void InsertRangeAfter(T item, IEnumerable<T> items)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (!this.map.TryGetValue(item, out Item content))
            {
                throw new ArgumentException(NotAMember);
            }

            this.CreateListAndAddToMap(items, out var anItem, out var lastItem);

            if (anItem == null)
            {
                return;
            }

            // A null successor (the anchor is the tail) makes the last new node the tail.
            this.InsertList(content, content.Successor, anItem, lastItem);
        }

        /// <summary>Inserts an item after the given position.</summary>
        /// <param name="item">item after a new value will be inserted.</param>
        /// <param name="newValue">value to insert.</param>
        /// <returns>True if a new <see cref="newValue" /> item was inserted. False if not, e. g. because a duplicate already exists.</returns>
        public bool InsertAfter(T item, T newValue)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (newValue == null)
            {
                throw new ArgumentNullException(nameof(newValue));
            }

            // Duplicate check comes before the anchor lookup, so an existing newValue returns
            // false even with an unknown anchor.
            if (this.map.ContainsKey(newValue))
            {
                return false;
            }

            if (!this.map.TryGetValue(item, out Item content))
            {
                throw new ArgumentException(NotAMember);
            }

            // Goes through the private Insert, which adds the map entry and links in one step.
            this.Insert(content, content.Successor, newValue);

            return true;
        }

        /// <summary>
        /// Caller must have checked that item is absent. Dictionary.Add throws on a duplicate key.
        /// </summary>
        private void Insert(Item before, Item after, T item)
        {
            var newItem = new Item(item);
            this.map.Add(item, newItem);
            this.InsertList(before, after, newItem, newItem);
        }

        /// <summary>
        /// Splices the chain first..last between two adjacent nodes. A null before or after stands
        /// for the head or tail edge. first..last must already be linked to each other.
        /// </summary>
        private void InsertList(Item before, Item after, Item first, Item last)
        {
            // Both sides are handled independently, so a block can replace head and tail at once
            // when the set was empty.
            if (after != null)
            {
                last.Successor = after;
                after.Predecessor = last;
            }
            else
            {
                this.tail = last;
            }

            if (before != null)
            {
                first.Predecessor = before;
                before.Successor = first;
            }
            else
            {
                this.head = first;
            }

            // Every splice path bumps the version here, so callers must not bump it again.
            ++this.version;
        }

        /// <summary>(8) Removes the first occurrence of a specific object from the <see cref="ICollection{T}" />.</summary>
        /// <inheritdoc cref="Remove(T,out int)" />
        public bool Remove(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Removing the key first means a missing item leaves both the chain and the version
            // untouched.
            if (!RemoveAndGet(this.map, item, out Item delItem))
            {
                return false;
            }

            // Unlinks on both sides. With no predecessor the node was the head, with no successor
            // it was the tail.
            if (delItem.Predecessor != null)
            {
                delItem.Predecessor.Successor = delItem.Successor;
            }
            else
            {
                this.head = delItem.Successor;
            }

            if (delItem.Successor != null)
            {
                delItem.Successor.Predecessor = delItem.Predecessor;
            }
            else
            {
                this.tail = delItem.Predecessor;
            }

            // The removed node's own links are left as they are. Nothing reachable from head
            // points to it afterwards.
            ++this.version;
            return true;
        }

        /// <summary>(8) Removes the first occurrence of a specific object from the <see cref="ICollection{T}" />.</summary>
        /// <returns>true if <param name="item" /> was successfully removed from the <see cref="ICollection{T}" />; otherwise, false. This method also returns false if  is not found in the original <see cref="ICollection{T}" />.</returns>
        public bool Remove(T item, out int index)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (!RemoveAndGet(this.map, item, out Item delItem))
            {
                index = -1;
                return false;
            }

            // The position must be read before unlinking, because Index walks the predecessors
            // that are about to change.
            index = delItem.Index;

            if (delItem.Predecessor != null)
            {
                delItem.Predecessor.Successor = delItem.Successor;
            }
            else
            {
                this.head = delItem.Successor;
            }

            if (delItem.Successor != null)
            {
                delItem.Successor.Predecessor = delItem.Predecessor;
            }
            else
            {
                this.tail = delItem.Predecessor;
            }

            ++this.version;
            return true;
        }

        /// <summary>(9) Removes a range fro the set starting from its index.</summary>
        public void RemoveRange(int index, int count)
        {
            this.AssertValidIndex(index);

            if (count < 1)
            {
                const string Message = "Count must be greater than zero.";
                throw new ArgumentOutOfRangeException(nameof(count), Message);
            }

            // Guarantees count nodes exist from index onward, so the walk below never reaches null
            // early.
            if (count + index > this.Count)
            {
                const string Message = "Removing range will exceed collection size.";
                throw new ArgumentOutOfRangeException(nameof(count), Message);
            }

            var current = this.FromIndex(index);
            // Remembered before the walk so the gap can be closed from the node in front of the
            // range.
            var before = current.Predecessor;
            for (var i = 0; i < count; i++)
            {
                // Only map entries are removed inside the loop. The chain is cut once afterwards,
                // which is why RemoveRange costs O(count) plus the positioning walk.
                this.map.Remove(current.Payload);

                current = current.Successor;
            }

            // After the loop, current is the first node past the range, or null if the range ran
            // to the tail.
            if (before == null)
            {
                this.head = current;
            }
            else
            {
                before.Successor = current;
            }

            if (current == null)
            {
                this.tail = before;
            }
            else
            {
                current.Predecessor = before;
            }

            ++this.version;
        }

        /// <summary>(10) Removes all items from the <see cref="ICollection{T}" />.</summary>
        public void Clear()
        {
            // Dropping head and tail releases the whole chain, so clearing does not walk the
            // nodes.
            this.map.Clear();
            this.head = null;
            this.tail = null;
            ++this.version;
        }

        private void CreateListAndAddToMap(
            IEnumerable<T> items,
            out Item first,
            out Item last)
        {
            first = null;
            last = null;

            // The filter checks the map while items is enumerated, and each item is added to the
            // map inside the loop. That is why repeats within the input are also skipped.
            try
            {
                foreach (var item in items.Where(item => !this.map.ContainsKey(item)))
                {
                    var newItem = new Item(item);
                    if (first == null)
                    {
                        first = newItem;
                        last = first;
                    }
                    else
                    {
                        last.Successor = newItem;
                        newItem.Predecessor = last;
                        last = newItem;
                    }

                    // The map entry goes in as each node is created. A failure while enumerating
                    // takes these items out of the map again before it propagates.
                    this.map.Add(item, newItem);
                }
            }
            catch
            {
                for (var node = first; node != null; node = node.Successor)
                {
                    this.map.Remove(node.Payload);
                }

                first = null;
                last = null;
                throw;
            }
        }

        private IEqualityComparer<T> Comparer => ((Dictionary<T, Item>)this.map).Comparer;

        private void AssertValidIndex(int index)
        {
            if (index >= this.map.Count)
            {
                throw new ArgumentOutOfRangeException(IndexTooBig);
            }

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(IndexTooSmall);
            }
        }

        private Item FromIndex(int index)
        {
            // Walks from the closer end. With Count 5, index 1 takes one step from the head, and
            // index 3 takes one step back from the tail (4).
            if (index < this.Count / 2)
            {
                // Start iteration at head:
                var headIndex = 0;
                var currentItem = this.head;
                // Post-increment: index 0 returns head with no steps.
                while (headIndex++ < index)
                {
                    currentItem = currentItem.Successor;
                }

                return currentItem;
            }

            // Start iteration at tail:
            var tailIndex = this.Count - 1;
            var currentTailItem = this.tail;
            // Post-decrement: index Count - 1 returns tail with no steps.
            while (tailIndex-- > index)
            {
                currentTailItem = currentTailItem.Predecessor;
            }

            return currentTailItem;
        }

        /// <summary>
        /// The value is only fetched when the key exists. A false return means nothing was removed.
        /// </summary>
        private static bool RemoveAndGet<TKey, TValue>(
            IDictionary<TKey, TValue> source,
            TKey item,
            out TValue value) => source.TryGetValue(item, out value)
                              && source.Remove(item);

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        public IEnumerator<T> GetEnumerator() => new Enumerator(this);

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        /// <inheritdoc cref="GetEnumerator" />
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        /// <summary>Modifies the current <see cref="ISet{T}" /> object to contain all elements that are present both in the current <see cref="ISet{T}" /> object and in the specified collection.</summary>
        public void UnionWith(IEnumerable<T> other) => this.AddRange(other);

        /// <summary>Modifies the current <see cref="ISet{T}" /> object to contain only elements that are present in that object and in the specified collection.</summary>
        public void IntersectWith(IEnumerable<T> other)
        {
            // Snapshots other first, so a lazy or repeated sequence is read only once.
            var otherSet = new HashSet<T>(other, this.Comparer);

            // toList is required because modifying the collection during enumeration
            // is forbidden.
            var toDelte = (from item in this
                           where !otherSet.Contains(item)
                           select item).ToList();

            // Removing from a ToList copy avoids the version check in the enumerator of this set.
            foreach (var item in toDelte)
            {
                this.Remove(item);
            }
        }

        /// <summary>Removes all elements in the specified collection from the current collection.</summary>
        public void ExceptWith(IEnumerable<T> other)
        {
            foreach (var item in other)
            {
                this.Remove(item);
            }
        }

        /// <summary>Modifies the current <see cref="ISet{T}" /> object to contain only elements that are present either in that object or in the specified collection, but not both.</summary>
        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            foreach (var item in new HashSet<T>(other, this.Comparer))
            {
                // Remove returns false for an absent item, which then gets added. A value repeated
                // in other is handled once.
                if (!this.Remove(item))
                {
                    this.Add(item);
                }
            }
        }

        /// <summary>Determines whether a <see cref="ISet{T}" /> object is a subset of the specified collection.</summary>
        public bool IsSubsetOf(IEnumerable<T> other)
        {
            var otherSet = new HashSet<T>(other, this.Comparer);

            // Every own key must be in other. An empty set is a subset of anything.
            return this.map.Keys.All(otherSet.Contains);
        }

        /// <summary>Determines whether the <see cref="ISet{T}" /> object is a superset of the specified collection.</summary>
        public bool IsSupersetOf(IEnumerable<T> other) => other.All(this.map.ContainsKey);

        /// <summary>Determines whether the <see cref="ISet{T}" /> is a proper superset of the specified collection.</summary>
        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            var count = 0;
            // Counts the matched elements of other. count++ != -1 is always true and only
            // increments. Repeats in other are counted once.
            return other.Distinct(this.Comparer).All(x => this.map.ContainsKey(x) && count++ != -1)
                   && this.Count > count;
        }

        /// <summary>Determines whether a <see cref="ISet{T}" /> object is a proper subset of the specified collection.</summary>
        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            var otherSet = new HashSet<T>(other, this.Comparer);

            // Proper subset: all own keys are contained and other has more distinct values. For
            // example, {1,2} against {1,2,3} gives 3 > 2.
            return this.map.Keys.All(otherSet.Contains) && otherSet.Count > this.map.Keys.Count;
        }

        /// <summary>Determines whether the current <see cref="ISet{T}" /> object and a specified collection share common elements.</summary>
        public bool Overlaps(IEnumerable<T> other) => other.Any(this.map.ContainsKey);

        /// <summary>Determines whether the current <see cref="ISet{T}" /> object and the specified collection contain the same elements.</summary>
        public bool SetEquals(IEnumerable<T> other)
        {
            var count = 0;
            // Counts distinct values in other and compares the count with Count. Every element must
            // also be a member.
            return other.Distinct(this.Comparer).All(x => this.map.ContainsKey(x) && count++ != -1)
                   && this.Count == count;
        }

        #region Nested Class: Item

        [ComVisible(false)]
        private sealed class Item
        {
            public Item(T payload) { this.Payload = payload; }

            public T Payload { get; }

            public Item Predecessor { get; set; }

            public Item Successor { get; set; }

            /// <summary>
            /// Iterative walk to the head. This costs O(position), one step per
            /// predecessor.
            /// </summary>
            public int Index
            {
                get
                {
                    var index = 0;
                    for (var predecessor = this.Predecessor; predecessor != null; predecessor = predecessor.Predecessor)
                    {
                        index++;
                    }

                    return index;
                }
            }
        }
        #endregion

        #region Nested Class: Enumerator

        /// <summary>
        /// A struct enumerator that captures the collection's version. Any change to the set after
        /// creation makes MoveNext and Reset throw.
        /// </summary>
        [ComVisible(false)]
        private struct Enumerator : IEnumerator<T>, IEnumerator
        {
            private const string ChangedWhileReading = "Collection changed during enumeration";
            private readonly OrderedSetDictionaryBased<T> collection;
            private readonly int version;
            private Item current;
            private bool reset;

            internal Enumerator(OrderedSetDictionaryBased<T> collection)
            {
                // Reset state means that the next MoveNext starts at the head rather than
                // following current.
                this.reset = true;
                this.collection = collection;
                this.version = collection.version;
                this.current = null;
            }

            /// <summary>Releases all resources used by this object.</summary>
            public void Dispose() { }

            /// <summary>
            /// Advances the enumerator to the next element of the collection.
            /// </summary>
            /// <returns><c>true</c></returns>
            /// <exception cref="InvalidOperationException">If the <see cref="Enumerator"/> has not been reset after modifying the underlying collection.</exception>
            public bool MoveNext()
            {
                // Checked on every step, so a change made mid-walk fails at the next MoveNext.
                this.AssertCollectionWasNotChanged();
                if (this.reset)
                {
                    this.reset = false;
                    // Head is read here and not at construction, so an enumerator created on an
                    // empty set still sees the chain as of its first step.
                    this.current = this.collection.head;
                    return this.current != null;
                }

                // A null current after the start means the walk ended on an empty set. Later calls
                // keep returning false.
                if (this.current?.Successor == null)
                {
                    return false;
                }

                this.current = this.current.Successor;
                return true;
            }

            /// <summary>
            /// Gets the element at the current position of the enumerator.
            /// </summary>
            public T Current => this.current == null
                                ? default
                                : this.current.Payload;

            /// <summary>
            /// Gets the element at the current position of the enumerator.
            /// </summary>
            /// <inheritdoc cref="Current"/>
            object IEnumerator.Current => this.Current;

            /// <summary>
            /// Sets the enumerator to its initial position, which is before the
            /// first element in the collection.
            /// </summary>
            /// <exception cref="InvalidOperationException">If the <see cref="Enumerator"/> has not been reset after modifying the underlying collection.</exception>
            void IEnumerator.Reset()
            {
                this.AssertCollectionWasNotChanged();
                this.current = null;
                this.reset = true;
            }

            /// <summary>
            /// If the underlying collection has changed than this method throws
            /// an <see cref="InvalidOperationException"/>.
            /// </summary>
            private void AssertCollectionWasNotChanged()
            {
                // The version is captured once. Reset does not refresh it, so a changed collection
                // keeps failing.
                if (this.version != this.collection.version)
                {
                    throw new InvalidOperationException(ChangedWhileReading);
                }
            }
        }
        #endregion
    }
}
