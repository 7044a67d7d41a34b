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
    /// This classes uses a dynamic array (<see cref="IList{T}"/> for content
    /// based store items in order that is on the cost of extra memory 
    /// allocations. The class's performance is as follows:
    ///
    ///                        Worst-Case,<para />
    /// Operation              Time-Complexity<para />
    /// -------------------    -------------------------------------<para />
    /// (1) Indexer-Register   both linear: O(log n) [1] and O(n) [2]<para />
    /// (2) Contains           O(1)<para />
    /// (3) CopyTo             both O(n)<para />
    /// (4/5) Add(Range)       both O(1)<para />
    /// (6/7) Insert(Range)    both O(n)<para />
    /// (8) Remove             both O(n)<para />
    /// (9) RemoveRange        O(n)<para />
    /// (10) Clear             both O(1)<para />
    /// (11) Indexer-Get       O(n)<para />
    /// FOOT1: unindexed requires O(log n) because of hashing<para />
    /// FOOT2: indexed requires O(n) in case of indexed because dictionary 
    ///  doesn´t provide an indexer function.<para />
    /// </summary>
    [ComVisible(false)]
    public class OrderedSetDictionaryListBased<T> : IOrderedSet<T>
    {
        private const string IndexTooBig = "Index exceeds collection size.";
        private const string IndexTooSmall = "Index must not be less than zero.";
        private const string NotAMember = "Item is not a collection member.";
        /// <summary>
        /// Maps each key to the node also held in list. Both must always contain the same nodes.
        /// </summary>
        private readonly Dictionary<T, Item> map;
        /// <summary>
        /// Holds the order. list[i].Index must equal i after every public call, which FixIndex
        /// restores after shifts.
        /// </summary>
        private readonly List<Item> list;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="OrderedSetDictionaryListBased{T}"/> class that is empty and
        /// uses the default equality comparer.
        /// </summary>
        public OrderedSetDictionaryListBased(IEqualityComparer<T> comparer = null)
        {
            if (comparer == null)
            {
                comparer = EqualityComparer<T>.Default;
            }

            this.map = new Dictionary<T, Item>(comparer);
            this.list = new List<Item>();
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="OrderedSetDictionaryListBased{T}"/> class that contains
        /// elements copied from the specified collection and uses the specified
        /// equality comparer.
        /// </summary>
        public OrderedSetDictionaryListBased(
            IEnumerable<T> collection,
            IEqualityComparer<T> comparer = null)
            : this(comparer) =>
            this.AddRange(collection
                          ?? throw new ArgumentException(nameof(collection)));

        /// <summary>
        /// Gets the index of the item in the set. (indexOf)
        /// </summary>
        /// <param name="item">The item to get the index for.</param>
        /// <returns>
        /// The zero-based index of the value, or <c>-1</c> if
        /// <paramref name="item"/> is not found in the collection.
        /// </returns>
        public int IndexOf(T item)
        {
            // Unlike Contains, a null item is passed straight to the dictionary lookup.
            if (!this.map.TryGetValue(item, out Item content))
            {
                return -1;
            }

            // Stored position, read in O(1). It is valid only because every shift is followed by
            // FixIndex.
            return content.Index;
        }

        /// <summary>
        /// Gets the <typeparamref name="T"/> item at the given
        /// <see cref="index" />
        /// </summary>
        /// <param name="index">The zero-based index of the item.</param>
        /// <returns>The item, stored at the given index.</returns>
        public T GetAt(int index) => this.list[index]
                                         .Payload;

        /// <summary>
        /// (2) Determines whether the <see cref="IOrderedSet{T}" />
        /// contains a specific value.
        /// </summary>
        /// <inheritdoc cref="CopyTo" />
        public bool Contains(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return this.map.ContainsKey(item);
        }

        /// <summary>
        /// (3) Copies the elements of the <see cref="ICollection{T}" /> to an
        /// array, starting at the specified array index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional <see cref="Array"/> that is the destination of
        /// the elements copied from <see cref="ICollection{T}" />.
        /// The <see cref="Array"/> must have zero-based indexing.
        /// </param>
        /// <param name="arrayIndex">
        /// The zero-based index in <paramref name="array"/> at which copying
        /// begins.
        /// </param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // As in the linked version, arrayIndex itself is not range-checked.
            if (array.Length - arrayIndex < this.Count)
            {
                const string Message = "The number of elements in the source is greater than the available space from array index to the end of the destination array.";
                throw new ArgumentException(Message);
            }

            foreach (var item in this)
            {
                array[arrayIndex++] = item;
            }
        }

        /// <summary>
        /// Gets the number of items contained in the
        /// <see cref="OrderedSetDictionaryListBased{T}"/>.
        /// </summary>
        public int Count => this.map.Count;

        /// <summary>
        /// Gets a value indicating whether the collection is read-only.
        /// </summary>
        public bool IsReadOnly { get; } = false;

        /// <summary>
        /// (8) Removes the first occurrence of a specific object from the
        /// <see cref="ICollection{T}" />.
        /// </summary>
        /// <returns>
        /// true if <param name="item" /> was successfully removed from the
        /// <see cref="ICollection{T}" />; otherwise, false. This method also
        /// returns false if  is not found in the original
        /// <see cref="ICollection{T}" />.
        /// </returns>
        public bool Remove(T item, out int index)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // The key is removed first. A missing item leaves list and map untouched.
            if (!RemoveAndGet(this.map, item, out Item delItem))
            {
                index = -1;
                return false;
            }

            // Index is read before RemoveAt, because after the removal the slot holds the next
            // item.
            index = delItem.Index;
            this.list.RemoveAt(index);
            // Every later item moved down by one, so its stored Index is rewritten from the gap
            // onward. For example, removing index 1 of 4 renumbers the old items 2 and 3 to 1 and
            // 2.
            this.FixIndex(index);
            return true;
        }

        /// <summary>
        /// (8) Removes the first occurrence of a specific object from the
        /// <see cref="ICollection{T}" />.
        /// </summary>
        /// <inheritdoc cref="Remove(T,out int)" />
        public bool Remove(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return this.Remove(item, out _);
        }

        /// <summary>(9) Removes a range fro the set starting from its index.</summary>
        public void RemoveRange(int index, int count)
        {
            if (index >= this.map.Count)
            {
                throw new ArgumentOutOfRangeException(IndexTooBig);
            }

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(IndexTooSmall);
            }

            if (count < 1)
            {
                const string Message = "Count must be greater than zero.";
                throw new ArgumentOutOfRangeException(nameof(count), Message);
            }

            if (count + index > this.Count)
            {
                const string Message = "Removing range will exceed collection size.";
                throw new ArgumentOutOfRangeException(nameof(count), Message);
            }

            // Removes keys before the list range disappears, because the payloads are read from
            // the list.
            for (var i = index; i < index + count; i++)
            {
                this.map.Remove(this.list[i]
                                    .Payload);
            }

            this.list.RemoveRange(index, count);
            // Items after the removed block shift down by count and are renumbered from index
            // onward.
            this.FixIndex(index);
        }

        /// <summary>(10) Removes all items from the <see cref="ICollection{T}" />.</summary>
        public void Clear()
        {
            this.map.Clear();
            this.list.Clear();
        }

        /// <summary>(4) Adds the specified item to the set.</summary>
        /// <inheritdoc cref="Add" />
        void ICollection<T>.Add(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            this.Add(item);
        }

        /// <summary>(5) Adds the specified items to the set.</summary>
        /// <param name="items">The items to add to the set.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="items"/> is <c>null</c>.</exception>
        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // Pre-sizing is only a capacity hint. Duplicates may leave the list shorter than the
            // input.
            var toAdd = items is ICollection<T> collection
                        ? new List<Item>(collection.Count)
                        : new List<Item>(4);

            try
            {
                foreach (var item in items)
                {
                    if (this.map.ContainsKey(item))
                    {
                        continue;
                    }

                    // Map.Count already includes earlier items of this batch, so consecutive new
                    // items get consecutive positions after the current end.
                    var newItem = new Item(item, this.map.Count);
                    this.map.Add(item, newItem);
                    toAdd.Add(newItem);
                }
            }
            catch
            {
                // A failure while reading items, e.g. a null item, takes the items of this call
                // out of the map again, so map and list stay in step.
                toAdd.ForEach(x => this.map.Remove(x.Payload));
                throw;
            }

            // The new nodes are appended in one call once the whole input has been read.
            if (toAdd.Any())
            {
                this.list.AddRange(toAdd);
            }
        }

        /// <summary>(4) Adds the specified item to the set.</summary>
        /// <returns>
        /// <c>true</c> if the item is added to the set; <c>false</c> if the
        /// item is already in the set.
        /// </returns>
        /// <exception cref="ArgumentNullException">If <paramref name="item"/> is <c>null</c>.</exception>
        public bool Add(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (this.map.ContainsKey(item))
            {
                return false;
            }

            // The index equals Count before the add, which is exactly the append slot.
            var newItem = new Item(item, this.map.Count);
            this.map.Add(item, newItem);
            this.list.Add(newItem);
            return true;
        }

        /// <summary>
        /// (6) Insert the specified item at the given index. If the
        /// <paramref name="item" /> is already there, nothing happens.
        /// </summary>
        /// <inheritdoc cref="CopyToIndex" />
        public bool Insert(int index, T item)
        {
            if (index > this.map.Count)
            {
                throw new ArgumentOutOfRangeException(IndexTooBig);
            }

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(IndexTooSmall);
            }

            // Index == Count delegates to Add. That path runs before the null check, so Add's own
            // check applies.
            if (index == this.map.Count)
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

            // The node takes the target slot. The old occupant and everything after it move up by
            // one.
            var newItem = new Item(item, index);
            this.map.Add(item, newItem);
            this.list.Insert(index, newItem);
            // Renumbers from index, covering the new node and all shifted ones. For example,
            // inserting at 1 into 4 items rewrites slots 1 through 4.
            this.FixIndex(index);
            return true;
        }

        /// <summary>Insert the specified items at the given index.</summary>
        /// <inheritdoc cref="CopyToIndex" />
        public void InsertRange(int index, IEnumerable<T> items)
        {
            if (index > this.map.Count)
            {
                throw new ArgumentOutOfRangeException(IndexTooBig);
            }

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(IndexTooSmall);
            }

            if (index == this.map.Count)
            {
                this.AddRange(items);
                return;
            }

            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            var newItems = items is ICollection<T> collection
                           ? new List<Item>(collection.Count)
                           : new List<Item>(4);

            // New nodes get consecutive positions starting at index, skipping duplicates, so their
            // stored Index is already right.
            var insertOffset = index;
            try
            {
                foreach (var item in items)
                {
                    if (this.map.ContainsKey(item))
                    {
                        continue;
                    }

                    var newItem = new Item(item, insertOffset++);
                    this.map.Add(item, newItem);
                    newItems.Add(newItem);
                }
            }
            catch
            {
                // As in AddRange, a failure while reading items undoes this call's map entries.
                newItems.ForEach(x => this.map.Remove(x.Payload));
                throw;
            }

            // An empty newItems list is a harmless no-op for List.InsertRange.
            this.list.InsertRange(index, newItems);
            // Only the old items after the block need renumbering. For example, 2 new items at
            // index 1 means renumbering starts at 3.
            this.FixIndex(index + newItems.Count);
        }

        /// <summary>Inserts an item before the given position.</summary>
        /// <inheritdoc cref="CopyToIndex" /><param name="item">
        /// item after a new value will be inserted.
        /// </param>
        /// <param name="newValue">value to insert.</param>
        /// <returns>
        /// True if a new <see cref="newValue" /> item was inserted. False if
        /// not, e. g. because a duplicate already exists.
        /// </returns>
        public bool InsertBefore(T item, T newValue)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (!this.map.TryGetValue(item, out Item content))
            {
                throw new ArgumentException(NotAMember);
            }

            // The anchor's position becomes the new item's position, which pushes the anchor back
            // by one.
            return this.Insert(content.Index, newValue);
        }

        /// <summary>Inserts an item before the given position.</summary>
        /// <inheritdoc cref="CopyToIndex" /><param name="item">
        /// item after a new value will be inserted.
        /// </param>
        /// <param name="values">values to insert.</param>
        public void InsertRangeBefore(T item, IEnumerable<T> values)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (!this.map.TryGetValue(item, out Item content))
            {
                throw new ArgumentException(NotAMember);
            }

            // Inserting at the anchor's position puts the whole block in front of the anchor.
            this.InsertRange(content.Index, values);
        }

        /// <summary>Inserts an item after the given position.</summary>
        /// <inheritdoc cref="CopyToIndex" /><param name="item">
        /// item after a new value will be inserted.
        /// </param>
        /// <param name="newValue">value to insert.</param>
        /// <returns>
        /// True if a new <see cref="newValue" /> item was inserted. False if
        /// not, e. g. because a duplicate already exists.
        /// </returns>
        public bool InsertAfter(T item, T newValue)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (!this.map.TryGetValue(item, out Item content))
            {
                throw new ArgumentException(NotAMember);
            }

            // Index + 1 may equal Count, in which case Insert appends.
            return this.Insert(content.Index + 1, newValue);
        }

        /// <summary>Inserts an item before the given position.</summary>
        /// <inheritdoc cref="CopyToIndex" /><param name="item">
        /// item after a new value will be inserted.
        /// </param>
        /// <param name="values">values to insert.</param>
        public void InsertRangeAfter(T item, IEnumerable<T> values)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (!this.map.TryGetValue(item, out Item content))
            {
                throw new ArgumentException(NotAMember);
            }

            // Index + 1 may equal Count, in which case InsertRange appends.
            this.InsertRange(content.Index + 1, values);
        }

        private static bool RemoveAndGet<TKey, TValue>(
            IDictionary<TKey, TValue> source,
            TKey item,
            out TValue value) => source.TryGetValue(item, out value)
                              && source.Remove(item);

        /// <summary>
        /// Restores list[i].Index == i from start to the end. Slots before start must already be
        /// correct.
        /// </summary>
        private void FixIndex(int start)
        {
            for (var i = start; i < this.list.Count; i++)
            {
                this.list[i]
                    .Index = i;
            }
        }

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        public IEnumerator<T> GetEnumerator() => this.list.Select(x => x.Payload)
                                                     .GetEnumerator();

        /// <summary>
        /// (11) Returns an enumerator that iterates through the collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        /// <summary>
        /// Modifies the current <see cref="ISet{T}" /> object to contain all
        /// elements that are present both in the current
        /// <see cref="ISet{T}" /> object and in the specified collection.
        /// </summary>
        public void UnionWith(IEnumerable<T> other) => this.AddRange(other);

        /// <summary>
        /// Modifies the current <see cref="ISet{T}" /> object to contain
        /// only elements that are present in that object and in the
        /// specified collection.
        /// </summary>
        public void IntersectWith(IEnumerable<T> other)
        {
            var otherSet = new HashSet<T>(other, this.map.Comparer);
            // A copy is needed because removing during enumeration of the list would throw.
            var toDelte = (from item in this
                           where !otherSet.Contains(item)
                           select item).ToList();

            foreach (var item in toDelte)
            {
                this.Remove(item);
            }
        }

        /// <summary>
        /// Removes all elements in the specified collection from the
        /// current collection.
        /// </summary>
        public void ExceptWith(IEnumerable<T> other)
        {
            foreach (var item in other)
            {
                this.Remove(item);
            }
        }

        /// <summary>
        /// Modifies the current <see cref="ISet{T}" /> object to contain only
        /// elements that are present either in that object or in the
        /// specified collection, but not both.
        /// </summary>
        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            foreach (var item in other.Distinct(this.map.Comparer))
            {
                // A failed Remove means absent, so the item is added at the end. Repeats in other
                // are handled once.
                if (!this.Remove(item))
                {
                    this.Add(item);
                }
            }
        }

        /// <summary>
        /// Determines whether a <see cref="ISet{T}" /> object is a subset
        /// of the specified collection.
        /// </summary>
        public bool IsSubsetOf(IEnumerable<T> other)
        {
            var otherSet = new HashSet<T>(other, this.map.Comparer);

            return this.map.Keys.All(otherSet.Contains);
        }

        /// <summary>
        /// Determines whether the <see cref="ISet{T}" /> object is a superset
        /// of the specified collection.
        /// </summary>
        public bool IsSupersetOf(IEnumerable<T> other) => other.All(this.map.ContainsKey);

        /// <summary>
        /// Determines whether the <see cref="ISet{T}" /> is a proper superset
        /// of the specified collection.
        /// </summary>
        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            var count = 0;
            // Counts distinct values in other. The increment is always true and only counts, so
            // repeats in other are counted once.
            return other.Distinct(this.map.Comparer).All(x => this.map.ContainsKey(x) && count++ != -1)
                   && this.Count > count;
        }

        /// <summary>
        /// Determines whether a <see cref="ISet{T}" /> object is a proper subset
        /// of the specified collection.
        /// </summary>
        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            var otherSet = new HashSet<T>(other, this.map.Comparer);

            // Proper subset means all keys are contained and other has more distinct values.
            return this.map.Keys.All(otherSet.Contains) && otherSet.Count > this.map.Keys.Count;
        }

        /// <summary>
        /// Determines whether the current <see cref="ISet{T}" /> object and a
        /// specified collection share common elements.
        /// </summary>
        public bool Overlaps(IEnumerable<T> other) => other.Any(this.map.ContainsKey);

        /// <summary>
        /// Determines whether the current <see cref="ISet{T}" /> object and the
        /// specified collection contain the same elements.
        /// </summary>
        public bool SetEquals(IEnumerable<T> other)
        {
            var count = 0;
            return other.Distinct(this.map.Comparer).All(x => this.map.ContainsKey(x) && count++ != -1)
                   && this.Count == count;
        }

        // Caution: Saves the key for a List removal
        private sealed class Item
        {
            /// <summary>
            /// The index must be the node's final slot in list at insertion time, or FixIndex must
            /// run over it.
            /// </summary>
            public Item(T payload, int index)
            {
                this.Payload = payload;
                this.Index = index;
            }

            public T Payload { get; }

            public int Index { get; set; }
        }
    }
}
