using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;

    /// <summary>
    /// Linked-list based ordered set. Allows:
    /// - insert/delete in O(1) given the position
    /// - lookup by value in O(1) (through a separate set)
    /// - enumeration, contains, ...
    /// </summary>
	[global::System.Runtime.InteropServices.ComVisible(false)]
    public sealed class OrderedSetLinkedListBased<T> : IOrderedSet<T>
    {
        // Message in case sync breaks down, for distinguishing this case from efficiency-related log messages
        private const string OnlyRemovedFromSet = "Sync failed: item removed from set but not from list.";

        // For remembering new items
        private readonly HashSet<T> hashSet;

        // For keeping them in the right order
        private LinkedItemCollection linkedItemCollection;

        /// <summary>
        /// Both the hash set and the linked list use the same comparer, so membership and position
        /// lookups agree on which items count as equal.
        /// </summary>
        public OrderedSetLinkedListBased(IEqualityComparer<T> comparer = null)
        {
            if (comparer == null)
            {
                comparer = EqualityComparer<T>.Default;
            }

            hashSet = new HashSet<T>(comparer);
            linkedItemCollection = new LinkedItemCollection(comparer);
        }

        /// <summary>
        /// A null collection throws ArgumentException, not ArgumentNullException; duplicates within
        /// the collection are kept once, at their first position.
        /// </summary>
        public OrderedSetLinkedListBased(IEnumerable<T> collection, IEqualityComparer<T> comparer = null) : this(comparer)
        {
            if (collection == null)
            {
                throw new ArgumentException("collection");
            }

            AddRange(collection);
        }

        /// <summary>
        /// Set element count
        /// </summary>
        public int Count
        {
            // Count comes from the hash set, so it relies on the set and the list holding exactly
            // the same items.
            get { return hashSet.Count; }
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Determines whether the set contains a specific element.
        /// Runtime: O(1)
        /// </summary>
        /// <param name="item">The element searched for.</param>
        /// <returns>Whether the element was found.</returns>
        public bool Contains(T item)
        {
            return hashSet.Contains(item);
        }

        /// <summary>
        /// Gives the position of an element in the set, or -1 if it isn't in
        /// it. Runtime O(n), since it has to go through the list until it finds it.
        /// </summary>
        public int IndexOf(T item)
        {
            if (!hashSet.Contains(item))
            {
                return -1;
            }

            // The set check first means the list walk only runs for items known to be present.
            return linkedItemCollection.IndexOf(item);
        }

        /// <summary>
        /// Adds, if there isn't an equal element already, an element and returns whether it succeded.
        /// </summary>
        /// <param name="item">The element to add.</param>
        /// <returns>Whether an element was added.</returns>
        public bool Add(T item)
        {
            // The set decides uniqueness; the list is only touched when the item is new, so a
            // duplicate leaves both unchanged.
            if (hashSet.Add(item))
            {
                linkedItemCollection.Add(item);
                return true;
            }

            return false;
        }

        void ICollection<T>.Add(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException();
            }

            Add(item);
        }

        /// <summary>
        /// Inserts an element after a given position. Runtime O(n).
        /// Exception in case index is larger than the set size.
        /// </summary>
        /// <param name="index">The position to insert after.</param>
        /// <param name="item">The element to insert.</param>
        /// <returns>Whether the insert succeded.</returns>
        public bool Insert(int index, T item)
        {
            // The item enters the set before the list; if the list rejects the index, the catch
            // takes it back out so the two stay in step.
            if (hashSet.Add(item))
            {
                try
                {
                    linkedItemCollection.Insert(index, item);
                    return true;
                }
                catch
                {
                    // Restore the set!
                    hashSet.Remove(item);
                    throw;
                }
            }

            return false;
        }

        /// <summary>
        /// Inserts elements after a given position. Runtime O(n).
        /// Exception in case index is larger than the set size.
        /// </summary>
        /// <param name="index">The position starting at which to insert the elements.</param>
        /// <param name="items">The items to insert.</param>
        public void InsertRange(
            int index,
            IEnumerable<T> items)
        {
            // Items already in the set, or repeated within items, are dropped here, so only new
            // ones reach the list, each once, in input order.
            var itemsList = new List<T>();

            foreach (var item in items)
            {
                if (hashSet.Add(item))
                {
                    itemsList.Add(item);
                }
            }

            // An empty or all-duplicate input inserts nothing, so the index is never checked in
            // that case.
            if (itemsList.Any())
            {
                try
                {
                    // If the list throws, every item just added to the set is removed again before
                    // rethrowing.
                    linkedItemCollection.InsertRange(index, itemsList);
                }
                catch
                {
                    // Restore the set
                    foreach (var element in itemsList)
                    {
                        hashSet.Remove(element);
                    }

                    throw;
                }
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // The list is copied to a temporary array first and then into the target, so the
            // target's bounds are checked by Array.CopyTo.
            this.linkedItemCollection
                .ToArray()
                .CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException();
            }

            int index;
            return this.Remove(item, out index);
        }

        /// <summary>
        /// Removes the item and returns the index of the removed item
        /// </summary>
        public bool Remove(T item, out int index)
        {
            // The set is updated first; a miss returns -1 without walking the list.
            if (!hashSet.Remove(item))
            {
                index = -1;
                return false;
            }

            // Once the set has dropped the item, the list must hold it too; if not, the two
            // structures were out of step and this throws with a distinct message.
            if (!linkedItemCollection.Remove(item, out index))
            {
                throw new Exception(OnlyRemovedFromSet);
            }

            return true;
        }


        public void RemoveRange(int index, int count)
        {
            // The list decides which items lie in the range; only those are then removed from the
            // set.
            var removed = this.linkedItemCollection.RemoveRange(index, count);
            foreach (var x in removed) {
                this.hashSet.Remove(x);
            }
        }

        public T GetAt(int index)
        {
            return this.linkedItemCollection.GetAt(index);
        }

        public void AddRange(IEnumerable<T> items)
        {
            // Appending is an insert at index Count, so duplicates are filtered the same way as in
            // InsertRange.
            this.InsertRange(this.Count, items);
        }

        /// <summary>
        /// Works like Insert except item finds the location to insert before
        /// </summary>
        public bool InsertBefore(
            T item,
            T newValue)
        {
            // If item is absent, IndexOf returns -1 and Insert is called with -1.
            int index = this.IndexOf(item);
            return this.Insert(index, newValue);
        }

        public void InsertRangeBefore(
            T item,
            IEnumerable<T> items)
        {
            int index = this.IndexOf(item);
            this.InsertRange(index, items);
        }

        /// <summary>
        /// same as InsertBefore just the other way around
        /// </summary>
        public bool InsertAfter(
            T item,
            T newValue)
        {
            // An absent item gives -1 + 1 = 0 and is rejected, as in the other ordered sets.
            int index = this.IndexOf(item) + 1;
            if (index == 0)
            {
                throw new ArgumentException("Item is not a collection member.");
            }

            return this.Insert(index, newValue);
        }

        public void InsertRangeAfter(
            T item,
            IEnumerable<T> items)
        {
            int index = this.IndexOf(item) + 1;
            if (index == 0)
            {
                throw new ArgumentException("Item is not a collection member.");
            }

            this.InsertRange(index, items);
        }

        public void Clear()
        {
            this.hashSet.Clear();
            // A fresh list replaces the old one, so open enumerators hold the old list and do not
            // see its version change.
            this.linkedItemCollection = new LinkedItemCollection(this.hashSet.Comparer);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.linkedItemCollection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void UnionWith(
            IEnumerable<T> other)
        {
            this.AddRange(other);
        }

        public void IntersectWith(
            IEnumerable<T> other)
        {
            // The other sequence is copied into a hash set first so each membership test is O(1);
            // it uses this set's comparer.
            var otherSet = new HashSet<T>(other, this.hashSet.Comparer);

            // doing the linear search twice because we don't
            // want to modify the list while enumerating it
            var toBeRemoved = new List<T>();
            // Removing inside this loop would raise the version and make the enumerator throw, so
            // removals are collected first.
            foreach (var item in this)
            {
                if (!otherSet.Contains(item))
                {
                    toBeRemoved.Add(item);
                }
            }

            // removing all items not in other
            foreach (var item in toBeRemoved)
            {
                this.Remove(item);
            }
        }

        public void ExceptWith(
            IEnumerable<T> other)
        {
            foreach (var item in other)
            {
                // Items not in this set are skipped; Remove returns false for them.
                this.Remove(item);
            }
        }

        public void SymmetricExceptWith(
            IEnumerable<T> other)
        {
            foreach (var item in other.Distinct(this.hashSet.Comparer))
            {
                // An item present in both is removed, one only in other is added at the end.
                if (!this.Remove(item))
                {
                    this.Add(item);
                }
            }
        }

        public bool IsSubsetOf(
            IEnumerable<T> other)
        {
            // Set comparisons ignore order, so they go straight to the hash set.
            return this.hashSet.IsSubsetOf(other);
        }

        public bool IsSupersetOf(
            IEnumerable<T> other)
        {
            return this.hashSet.IsSupersetOf(other);
        }

        public bool IsProperSupersetOf(
            IEnumerable<T> other)
        {
            return this.hashSet.IsProperSupersetOf(other);
        }

        public bool IsProperSubsetOf(
            IEnumerable<T> other)
        {
            return this.hashSet.IsProperSubsetOf(other);
        }

        public bool Overlaps(
            IEnumerable<T> other)
        {
            return this.hashSet.Overlaps(other);
        }

        public bool SetEquals(
            IEnumerable<T> other)
        {
            return this.hashSet.SetEquals(other);
        }

        /// <summary>
        /// A linked-list based collection.</summary>
        private sealed class LinkedItemCollection : IEnumerable<T>
        {
            #region Private members

            // For error messages
            private const string IndexTooBig = "Index exceeds collection size.";
            private const string IndexTooSmall = "Index must be zero or positive.";
            private const string ChangedWhileReading = "Collection changed during enumeration";

            #endregion Private members

            /// <summary>
            /// Same comparer as the owning hash set, so Find matches what the set thinks is equal.
            /// </summary>
            private readonly IEqualityComparer<T> comparer;

            // For checking write-consistency inside iterators as per http://en.csharp-online.net/ECMA-334_Chapter-20_Classes#20.4.3.3_Iterators
            private int version;

            /// <summary>
            /// Head and tail are both null when the list is empty; tail is kept so Add can append
            /// in O(1).
            /// </summary>
            private LinkedItem head;
            private LinkedItem tail;

            private int count;

            internal LinkedItemCollection(IEqualityComparer<T> comparer)
            {
                this.comparer = comparer;
            }

            public void Add(T item)
            {
                // An empty list gets a single node that is both head and tail.
                if (this.head == null)
                {
                    this.head = new LinkedItem(item);
                    this.tail = this.head;
                }
                else
                {
                    var newItem = new LinkedItem(item);
                    this.tail.Successor = newItem;
                    this.tail = newItem;
                }

                this.count++;
                this.version++;
            }

            public void Insert(int index, T item)
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException(IndexTooSmall);
                }

                // Append
                if (index == this.count)
                {
                    this.Add(item);
                    return;
                }

                // InsertInternal raises version itself only for index 0; version is raised again
                // here, which still marks the change.
                this.InsertInternal(index, item);
                this.count++;
                this.version++;
            }

            public void InsertRange(
                int index,
                IEnumerable<T> items)
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException(IndexTooSmall);
                }

                // Append
                if (index == this.count)
                {
                    // Appending one by one through Add keeps the tail correct for every new item.
                    foreach (var item in items)
                    {
                        this.Add(item);
                    }

                    return;
                }

                // Only the first item needs a positional walk; each later one is linked right
                // after the previous, keeping input order.
                LinkedItem current = null;
                foreach (var item in items)
                {
                    if (current == null)
                    {
                        // For an index past the end InsertInternal throws here, before any item is
                        // linked.
                        current = this.InsertInternal(index, item);
                    }
                    else
                    {
                        var newItem = new LinkedItem(item);
                        newItem.Successor = current.Successor;
                        current.Successor = newItem;
                        current = newItem;
                    }

                    // Count grows per item, but version once after the whole range.
                    this.count++;
                }

                this.version++;
            }

            // Insert could not do this before as it owed its existence also to Append
            // where Tail.Successor != null cannot exist (items get appended at the end)
            private LinkedItem InsertInternal(int index, T item)
            {
                var newItem = new LinkedItem(item);

                // Prepend
                if (index == 0)
                {
                    // A prepend never changes the tail because this path is only reached with a
                    // non-empty list (index 0 on an empty list is taken by the append branch).
                    newItem.Successor = this.head;
                    this.head = newItem;
                    this.version++;
                    return newItem;
                }

                // index equal to count never gets here, so anything larger is out of range.
                if (index > this.count)
                {
                    throw new ArgumentOutOfRangeException(IndexTooBig);
                }

                // The walk stops with predecessor at position index - 1; for index 2 it advances
                // once, so the new node sits between nodes 1 and 2.
                var predecessor = this.head;
                var successor = this.head.Successor;

                // Walk linked list until we find the items between which to insert the new item
                for (int i = 1; i < index; i++)
                {
                    predecessor = successor;
                    successor = successor.Successor;
                }

                // The successor is never null here, because index is below count, so the tail
                // stays valid.
                predecessor.Successor = newItem;
                newItem.Successor = successor;
                return newItem;
            }

            public bool Remove(T item, out int index)
            {
                LinkedItem itemFound;
                LinkedItem the_predecessor;
                // Find assumes a non-empty list, so the head check guards it.
                if (this.head != null &&
                    this.Find(item, out itemFound, out the_predecessor, out index))
                {
                    // Cut the item out
                    if (the_predecessor == null)
                    {
                        this.head = itemFound.Successor;
                    }
                    else
                    {
                        the_predecessor.Successor = itemFound.Successor;
                    }

                    // Removing the last node moves the tail back to the predecessor, which is null
                    // when the list becomes empty.
                    if (itemFound.Successor == null)
                    {
                        this.tail = the_predecessor;
                    }

                    this.count--;
                    this.version++;
                    return true;
                }

                index = -1;
                return false;
            }
			public global::System.Collections.Generic.IReadOnlyCollection<T> RemoveRange(int index, int countArg)
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException(IndexTooSmall);
                }
                else if (countArg + index > this.ToList().Count)
                {
                    throw new ArgumentOutOfRangeException("countArg", "Remove count exceeds collection size.");
                }
                int cursor = 0;
                LinkedItem the_predecessor = null;
                var the_current = this.head;
                // After this walk the_current is the first node to remove and the_predecessor the
                // node before it, or null when index is 0.
                for (; cursor != index && the_current != null; the_current = the_current.Successor, cursor++)
                {
                    the_predecessor = the_current;
                }
                var removedItems = new global::System.Collections.Generic.List<T>();
                // On return the_current is the first node kept after the range, or null if the
                // range reached the end.
                for (int i = 0; i < countArg && the_current != null; the_current = the_current.Successor, i++)
                {
                    removedItems.Add(the_current.Payload);
                }
                // The removed range is bypassed by linking the predecessor (or head) straight to
                // the first kept node.
                if (the_predecessor == null)
                {
                    // removed items contained the head
                    this.head = the_current;
                }
                else
                {
                    the_predecessor.Successor = the_current;
                }

                if (the_current == null)
                {
                    // removed items contained the tail
                    this.tail = the_predecessor;
                }
                // Count drops by the number actually collected, so a zero countArg changes nothing
                // but still raises version.
                this.count -= removedItems.Count;
                this.version++;
                return removedItems;
            }

            // Go through list, remember predecessor, look at payload -> Schlemiel the Painter but there
            // isn't a point in maintaining a hash table purely for bookkeeping (+ this is not a performance-
            // critical operation)
            private bool Find(T item, out LinkedItem find, out LinkedItem predecessor, out int index)
            {
                // The caller must ensure the list is not empty, since the head payload is read
                // without a null check.
                var current = this.head;
                if (this.comparer.Equals(current.Payload, item))
                {
                    predecessor = null;
                    find = current;
                    index = 0;
                    return true;
                }

                // index tracks the position of current, starting at 1 for the node after the head.
                index = 1;
                while (current.Successor != null)
                {
                    predecessor = current;
                    current = current.Successor;

                    if (this.comparer.Equals(current.Payload, item))
                    {
                        find = current;
                        return true;
                    }
                    index++;
                }

                // A miss reports index -1, which IndexOf passes straight on.
                predecessor = null;
                find = null;
                index = -1;
                return false;
            }

            public T GetAt(int index)
            {
                // The last item is taken from the tail without a walk; an index at or past count
                // is out of range.
                if (index >= this.count - 1)
                {
                    return index == this.count - 1 ? this.tail.Payload : throw new ArgumentOutOfRangeException(IndexTooBig);
                }

                var current = this.head;
                for (int i = 0; i < index; i++)
                {
                    current = current.Successor;
                }

                return current.Payload;
            }

            public int IndexOf(T item)
            {
                LinkedItem itemFound;
                LinkedItem predecessor;
                int index;
                // Find is called on the head without a check, so this relies on the outer IndexOf
                // only calling it when the item is present.
                this.Find(item, out itemFound, out predecessor, out index);
                return index;
            }

            public IEnumerator<T> GetEnumerator()
            {
                return new Enumerator(this);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            // Pay attention to naming conflict !!!
            private sealed class LinkedItem
            {
                public LinkedItem(T payload)
                {
                    this.Payload = payload;
                }

                public LinkedItem Successor { get; set; }

                public T Payload { get; }
            }

            private struct Enumerator : IEnumerator<T>
            {
                private readonly LinkedItemCollection collection;
                /// <summary>
                /// The version at creation is compared on every MoveNext so a change to the
                /// collection makes the enumeration throw.
                /// </summary>
                private readonly int version;
                private bool reset;

                // Can only go forward
                private LinkedItem current;

                internal Enumerator(LinkedItemCollection collection)
                {
                    this.reset = true;
                    this.collection = collection;
                    this.version = collection.version;
                    this.current = null;
                }

                public void Dispose()
                {
                }

                public bool MoveNext()
                {
                    this.AssertCollectionWasNotChanged();

                    // The first MoveNext starts at the head, so an empty list yields nothing.
                    if (this.reset)
                    {
                        this.reset = false;
                        this.current = this.collection.head;
                        return this.current != null;
                    }

                    // Past the last node MoveNext keeps returning false without moving current.
                    if (this.current?.Successor == null)
                    {
                        return false;
                    }

                    this.current = this.current.Successor;
                    return true;
                }

                public T Current
                {
                    // Before the first MoveNext, Current is default(T).
                    get { return this.current != null ? this.current.Payload : default(T); }
                }

                object System.Collections.IEnumerator.Current
                {
                    get { return this.Current; }
                }

                void System.Collections.IEnumerator.Reset()
                {
                    this.AssertCollectionWasNotChanged();
                    this.current = null;
                    this.reset = true;
                }

                private void AssertCollectionWasNotChanged()
                {
                    if (this.version != this.collection.version)
                    {
                        throw new InvalidOperationException(ChangedWhileReading);
                    }
                }
            }
        }
    }
}
