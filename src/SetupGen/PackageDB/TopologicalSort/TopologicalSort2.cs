using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Tornetec.SetupGen.PackageDB.TopologicalSort
{
    /// <summary>
    /// Generic topological sorting of items that name their immediate successors by key.
    /// </summary>
    [ComVisible(false)]
    public static class TopologicalSort2
    {
        /// <summary>
        /// Sorts the items so that every item comes before all of its successors.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <typeparam name="TKey">The type of the key (primary key)</typeparam>
        /// <param name="items">The items to sort.</param>
        /// <param name="successors">The delegate giving the keys of the immediate successors of an item; keys of no item are skipped.</param>
        /// <param name="key">The delegate giving the key of an item.</param>
        /// <param name="ignoreCycles">If true, an edge closing a cycle is skipped; if false, a cycle throws.</param>
        /// <returns>The items in topological order.</returns>
        /// <exception cref="ArgumentException">The items contain a cycle and <paramref name="ignoreCycles"/> is false.</exception>
        public static IEnumerable<TItem> Sort<TItem, TKey>(IList<TItem> items, Func<TItem, IEnumerable<TKey>> successors, Func<TItem, TKey> key, bool ignoreCycles)
        {
            var itemsByKey = new Dictionary<TKey, TItem>();
            foreach (TItem item in items)
            {
                itemsByKey[key(item)] = item;
            }

            // false: being visited (on the current path), true: done
            var visited = new Dictionary<TItem, bool>(new GenericEqualityComparer<TItem, TKey>(key));
            var sorted = new List<TItem>();
            foreach (TItem item in items)
            {
                Visit(item, itemsByKey, successors, visited, sorted, ignoreCycles);
            }

            // Each item was added after all its successors.
            sorted.Reverse();
            return sorted;
        }

        private static void Visit<TItem, TKey>(TItem item, Dictionary<TKey, TItem> itemsByKey, Func<TItem, IEnumerable<TKey>> successors,
            Dictionary<TItem, bool> visited, List<TItem> sorted, bool ignoreCycles)
        {
            bool done;
            if (visited.TryGetValue(item, out done))
            {
                if (!done && !ignoreCycles)
                {
                    throw new ArgumentException("Cyclic dependency found.");
                }

                return;
            }

            visited[item] = false;
            foreach (TKey successorKey in successors(item))
            {
                TItem successor;
                if (itemsByKey.TryGetValue(successorKey, out successor))
                {
                    Visit(successor, itemsByKey, successors, visited, sorted, ignoreCycles);
                }
            }

            visited[item] = true;
            sorted.Add(item);
        }
    }
}
