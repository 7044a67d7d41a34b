using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Tornetec.SetupGen.PackageDB.TopologicalSort
{
    /// <summary>
    /// Compare two different items, which have one identical property
    /// </summary>
    /// <typeparam name="TItem">The type of the item.</typeparam>
    /// <typeparam name="TKey">The type of the key (primary key)</typeparam>
    [ComVisible(false)]
    public class GenericEqualityComparer<TItem, TKey> : EqualityComparer<TItem>
    {
        /// <summary>
        /// The delegate to invoke for getting the primary key.
        /// </summary>
        private readonly Func<TItem, TKey> getKey;

        /// <summary>
        /// The key comparer
        /// </summary>
        private readonly EqualityComparer<TKey> keyComparer;

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericEqualityComparer{TItem, TKey}"/> class.
        /// </summary>
        /// <param name="getKey">The delegate for getting the key.</param>
        public GenericEqualityComparer(Func<TItem, TKey> getKey)
        {
            // Not checked for null; a null delegate fails on the first Equals or GetHashCode call
            // with a non-null item.
            this.getKey = getKey;
            // With string keys the default comparer is ordinal and case-sensitive.
            keyComparer = EqualityComparer<TKey>.Default;
        }

        /// <summary>
        /// Test if two items can be seen as the same object
        /// </summary>
        /// <param name="x">The item 1.</param>
        /// <param name="y">The item 2.</param>
        /// <returns></returns>
        public override bool Equals(TItem x, TItem y)
        {
            // Two nulls are equal, matching the hash of 0 given to null below.
            if (x == null && y == null) return true;

            if (x == null || y == null) return false;

            var xKey = getKey(x);
            var yKey = getKey(y);
            // Null keys are handled by the default comparer; two null keys count as equal.
            return keyComparer.Equals(xKey, yKey);
        }

        /// <summary>
        /// Returns a hash code
        /// </summary>
        /// <param name="obj">The object, for which a hash code should be determined.</param>
        /// <returns></returns>
        public override int GetHashCode(TItem obj)
        {
            // Hashing the key alone keeps items with equal keys in the same bucket, as Equals
            // requires.
            return (obj == null) ? 0 : keyComparer.GetHashCode(getKey(obj));
        }
    }
}
