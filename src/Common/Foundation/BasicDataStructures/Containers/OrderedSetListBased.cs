using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;

    /// <summary>
    /// An ordered set of items. Similar to the LinkedList based one except this one is based internally on a list.
    /// Has faster enumeration but slower inserting/deleting (O(n) instead of O(1)).
    /// </summary>
	[global::System.Runtime.InteropServices.ComVisible(false)]
    public sealed class OrderedSetListBased<T> : IOrderedSet<T>
    {
        // For remembering new items
        private readonly HashSet<T> hashSet;

        // For keeping them in the right order
        private readonly List<T> list;

        /// <summary>
        /// The list keeps order and the hash set uniqueness; the list itself has no comparer, so
        /// position lookups use the comparer of the hash set.
        /// </summary>
        public OrderedSetListBased(IEqualityComparer<T> comparer = null)
        {
            if (comparer == null)
            {
                comparer = EqualityComparer<T>.Default;
            }

            this.hashSet = new HashSet<T>(comparer);
            this.list = new List<T>();
        }

        public OrderedSetListBased(IEnumerable<T> collection, IEqualityComparer<T> comparer = null)
            : this(comparer)
        {
            if (collection == null)
            {
                throw new ArgumentException("collection");
            }

            this.AddRange(collection);
        }

        /// <summary>
        /// Set element count
        /// </summary>
        public int Count
        {
            // Count comes from the list, so it relies on list and set holding the same items.
            get { return this.list.Count; }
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
            return this.hashSet.Contains(item);
        }

        /// <summary>
        /// Gives the position of an element in the set, or -1 if it isn't in
        /// it. Runtime O(n), since it has to go through the list until it finds it.
        /// </summary>
        public int IndexOf(T item)
        {
            if (!this.hashSet.Contains(item))
            {
                return -1;
            }

            // The list is searched with the comparer given to the set.
            return this.list.FindIndex(x => this.hashSet.Comparer.Equals(x, item));
        }

        /// <summary>
        /// Adds, if there isn't an equal element already, an element and returns whether it succeded.
        /// </summary>
        /// <param name="item">The element to add.</param>
        /// <returns>Whether an element was added.</returns>
        public bool Add(T item)
        {
            if (this.hashSet.Add(item))
            {
                this.list.Add(item);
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

            this.Add(item);
        }

        /// <summary>
        /// Inserts an element after a given position. Runtime O(n).
        /// Exception in case index is larger than the set size.
        /// </summary>
        /// <param name="index">The position to insert after.</param>
        /// <param name="item">The element to insert.</param>
        /// <returns>Whether the insert succeeded.</returns>
        public bool Insert(int index, T item)
        {
            // The item enters the set first; if List.Insert rejects the index, the catch removes
            // it again so set and list stay in step.
            if (this.hashSet.Add(item))
            {
                try
                {
                    this.list.Insert(index, item);
                    return true;
                }
                catch
                {
                    // Restore the set!
                    this.hashSet.Remove(item);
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
            // Items already present or repeated in the input are dropped, so only new ones are
            // inserted, in input order.
            var itemsList = new List<T>();

            foreach (var item in items)
            {
                if (this.hashSet.Add(item))
                {
                    itemsList.Add(item);
                }
            }

            // With nothing new to insert, the index is never checked.
            if (itemsList.Any())
            {
                try
                {
                    this.list.InsertRange(index, itemsList);
                }
                catch
                {
                    // Restore the set
                    foreach (var element in itemsList)
                    {
                        this.hashSet.Remove(element);
                    }

                    throw;
                }
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.list.CopyTo(array, arrayIndex);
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
            // The set is updated first; a miss returns -1 without searching the list.
            if (!this.hashSet.Remove(item))
            {
                index = -1;
                return false;
            }

            // The index is taken from the list before removing, so the caller gets the position
            // the item had.
            index = this.list.FindIndex(x => this.hashSet.Comparer.Equals(x, item));
            this.list.RemoveAt(index);
            return true;
        }

        public void RemoveRange(int index, int count)
        {
            // The range is checked before the set is touched, so a too-large range leaves both
            // unchanged.
            if (index + count > this.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Items in the range are removed from the set first while they can still be read by
            // index.
            for (var indexX = index; indexX < index + count; indexX++)
            {
                this.hashSet.Remove(this.list[indexX]);
            }

            this.list.RemoveRange(index, count);
        }

        public T GetAt(int index)
        {
            return this.list[index];
        }

        public void AddRange(IEnumerable<T> items)
        {
            this.InsertRange(this.Count, items);
        }

        /// <summary>
        /// Works like Insert except item finds the location to insert before
        /// </summary>
        public bool InsertBefore(
            T item,
            T newValue)
        {
            // If item is absent, IndexOf gives -1 and List.Insert throws, after which the set is
            // restored.
            int index = this.IndexOf(item);
            return this.Insert(index, newValue);
        }

        public void InsertRangeBefore(
            T item,
            IEnumerable<T> items)
        {
            // An absent item gives -1 here, and List.InsertRange then throws once any new item is
            // present.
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
            this.list.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The list enumerator throws if the set is changed while it is being enumerated.
            return this.list.GetEnumerator();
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
            var otherSet = new HashSet<T>(other, this.hashSet.Comparer);

            // doing the linear search twice because we don't
            // want to modify the list while enumerating it
            var toBeRemoved = new List<T>();
            // Removing inside this loop would invalidate the list enumerator, so removals are
            // collected first.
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
                this.Remove(item);
            }
        }

        public void SymmetricExceptWith(
            IEnumerable<T> other)
        {
            var seen = new HashSet<T>(this.hashSet.Comparer);
            foreach (var item in other)
            {
                if (!seen.Add(item))
                {
                    continue;
                }

                // An item in both is removed; one only in other is appended at the end.
                if (!this.Remove(item))
                {
                    this.Add(item);
                }
            }
        }

        public bool IsSubsetOf(
            IEnumerable<T> other)
        {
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
    }
}
