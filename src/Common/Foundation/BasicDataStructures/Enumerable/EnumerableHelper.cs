namespace torneTec.Common.Foundation.BasicDataStructures.Enumerable;

#region Using Directives

using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

/// <summary>
/// Utility methods for IEnumerable implementations.
/// </summary>
[ComVisible(false)]
public static class EnumerableHelper
{
    /// <summary>
    /// Merges two ordered enumerables into one ordered enumerable.
    /// This assumes that all elements within the enumerable are ordered
    /// relative to one another by the same criteria as defined by the compare explessions.
    /// Additionally one has to pass in an equality comparer to define a fast method to find duplicate elements, ie enumerated elements that are members of both input enumerables.
    /// If the comparer is null, then the default comparer will be used.
    /// </summary>
    /// <typeparam name="T">Type of enumerated elements.</typeparam>
    /// <param name="master">Master enumerable for merging.</param>
    /// <param name="slave">Slave enumerable for merging.</param>
    /// <param name="comp">Comparer class for duplicate removal.</param>
    /// <returns>Merged enumerable.</returns>
    public static IEnumerable<T> OrderedMerge<T>(IEnumerable<T> master, IEnumerable<T> slave, IEqualityComparer<T> comp)
    {
        // Holds every master element, so a slave element also found in master is skipped rather
        // than emitted twice.
        HashSet<T> set = new HashSet<T>(master, comp);
        // Maps each slave element to its position in slave order; ToDictionary throws on a
        // duplicate slave element under the comparer.
        IDictionary<T, int> index = slave.Select((o, i) => new KeyValuePair<T, int>(o, i))
            .ToDictionary(p => p.Key, p => p.Value, comp);
        // Master is enumerated a second time here (once went into the set), so master must be
        // re-enumerable and give the same order both times.
        IEnumerator<T> mit = master.GetEnumerator();
        IEnumerator<T> reenum = slave.GetEnumerator();
        // Counts slave elements consumed so far; slave elements with an index below this have
        // already been emitted or skipped.
        int i = 0;
        while (mit.MoveNext())
        {
            bool emptyMaster = false;
            // Master elements absent from slave have no anchor in slave order and are emitted
            // directly.
            while (!index.ContainsKey(mit.Current))
            {
                yield return mit.Current;
                if (!mit.MoveNext())
                {
                    emptyMaster = true;
                    break;
                }
            }

            // Master ran out while emitting unanchored elements; the remaining slave elements are
            // flushed after the loop.
            if (emptyMaster)
            {
                break;
            }

            // Emit the slave elements ordered before the current master element.
            int ni;
            // Advances slave until its position reaches the index of the current master element.
            // Example: slave A,B,C and master element C at index 2 consumes A and B, i goes from 0
            // to 2, and C itself is left for the final loop, where the set filters it out.
            while (
                index.TryGetValue(mit.Current, out ni)
                && ni > i
                && reenum.MoveNext())
            {
                ++i;

                if (!set.Contains(reenum.Current))
                {
                    yield return reenum.Current;
                }
            }

            yield return mit.Current;
        }

        // Emits the slave tail beyond the last anchored master element, still without elements
        // already in master.
        while (reenum.MoveNext())
        {
            if (!set.Contains(reenum.Current))
            {
                yield return reenum.Current;
            }
        }
    }

    /// <summary>
    /// Merges two ordered enumerables into one ordered enumerable.
    /// This assumes that all elements within the enumerable are ordered
    /// relative to one another by the same criteria as defined by the compare explessions.
    /// To find duplicate elements, ie enumerated elements that are members of both input enumerables the default equality comparer is used.
    /// </summary>
    /// <typeparam name="T">Type of enumerated elements.</typeparam>
    /// <param name="master">Master enumerable for merging.</param>
    /// <param name="slave">Slave enumerable for merging.</param>
    /// <returns>Merged enumerable.</returns>
    public static IEnumerable<T> OrderedMerge<T>(IEnumerable<T> master, IEnumerable<T> slave)
    {
        return EnumerableHelper.OrderedMerge<T>(master, slave, EqualityComparer<T>.Default);
    }

    /// <summary>
    /// Try to get the node based on a path to that node (given as IEnumerable&lt;string&gt;) and the ITreeHierarchy.
    /// </summary>
    /// <typeparam name="T">Type that compares a path element to a node.</typeparam>
    /// <typeparam name="U">Type of node to consider.</typeparam>
    /// <param name="path">Path to search in the forest.</param>
    /// <param name="forest">The forest used for search.</param>
    /// <param name="isMatch">Functor deciding if the node of type U matches the path element of type T.</param>
    /// <param name="node">The returned node.</param>
    /// <returns>Flags if a node was found.</returns>
    public static bool TryFindPathInForest<T, U>(IEnumerable<T> path, IForest<U> forest, Functor<T, U, bool> isMatch, out U node)
    {
        // Stays true only while no path element has been processed, which tells an empty path
        // apart from a found node.
        bool topLevel = true;
        U current = default(U);
        foreach (T element in path)
        {
            IEnumerator<U> hierachy;
            if (topLevel)
            {
                topLevel = false;
                hierachy = forest.TopNodes.GetEnumerator();
            }
            else
            {
                // Each later path element is matched only among children of the node matched one
                // level up.
                hierachy = forest.Children(current).GetEnumerator();
            }

            bool found = false;
            // The first matching candidate wins; later siblings that also match are ignored.
            while (!found && hierachy.MoveNext())
            {
                U hierarchyCandidate = hierachy.Current;
                if (isMatch(element, hierarchyCandidate))
                {
                    current = hierarchyCandidate;
                    found = true;
                }
            }

            // A level without a match fails the whole search and resets the out value to default.
            if (!found)
            {
                node = default(U);
                return false;
            }
        }

        node = current;
        // An empty path yields false with the default node, because no level was matched.
        return !topLevel;
    }
}
