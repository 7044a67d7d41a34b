/*
 * Builds a forest of the differences between two forests. CompareGraphs.Compare reports
 * corresponding, missing and added nodes through three callbacks, and each report is stored as a
 * pair of (path, node) pairs, where a null side means that forest lacks the node. The list is
 * filled once in the constructor. Children and TopNodes then rebuild the tree shape from the
 * paths: a top node's path has a null Tail, and a child's path Tail equals its parent's path.
 */
#region

using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using torneTec.Common.Foundation.FundamentalTypes;

#endregion

namespace torneTec.Common.Foundation.GraphAlgorithms
{
    using torneTec.Common.Foundation.BasicDataStructures.Containers;

    [System.Runtime.InteropServices.ComVisible(false)]
    public class DiffForest<T> :
        BasicForest<Pair<Pair<LinkedList<int>, T>, Pair<LinkedList<int>, T>>>
    {
        #region Fields

        private readonly System.Collections.Generic.IEqualityComparer<T> comparer;
        private readonly List<Pair<Pair<LinkedList<int>, T>, Pair<LinkedList<int>, T>>> differences =
            new List<Pair<Pair<LinkedList<int>, T>, Pair<LinkedList<int>, T>>>();
        private readonly IForest<T> forest1;
        private readonly IForest<T> forest2;
        private readonly System.Collections.Generic.IEqualityComparer<LinkedList<int>> pathComparer;

        private readonly IEnumerable<T> startNodes1;
        private readonly IEnumerable<T> startNodes2;

        #endregion Fields

        #region Constructors

        public DiffForest(IEnumerable<T> startNodes1, IForest<T> forest1, IEnumerable<T> startNodes2, IForest<T> forest2,
            System.Collections.Generic.IEqualityComparer<T> comparer)
        {
            this.comparer = comparer;
            // Null entries are dropped and the rest are copied to an array, so later changes to
            // the caller's sequence don't affect the comparison.
            this.startNodes1 = CopyWithoutNulls(startNodes1);
            this.forest1 = forest1;
            this.startNodes2 = CopyWithoutNulls(startNodes2);
            this.forest2 = forest2;
            // Used by Children to match a child's path Tail against a parent's path.
            this.pathComparer = LinkedList<int>.GetExtendedEqualityComparer(System.Collections.Generic.EqualityComparer<int>.Default);
            // Must run last, since it reads the comparer, start nodes and forests assigned above.
            CalculateDiffs();
        }

        private static IEnumerable<T> CopyWithoutNulls(IEnumerable<T> startNodes)
        {
            startNodes = startNodes ?? Enumerable.Empty<T>();
            return startNodes.Where(x => x != null).ToArray();
        }

        #endregion Constructors

        #region Methods

        private void CalculateDiffs()
        {
            differences.Clear();
            CompareGraphs.Compare(startNodes1, forest1, startNodes2, forest2, comparer,
                AddCorresponding, AddMissing, AddAdded);
        }

        public override IEnumerable<Pair<Pair<LinkedList<int>, T>, Pair<LinkedList<int>, T>>> Children(Pair<Pair<LinkedList<int>, T>, Pair<LinkedList<int>, T>> t)
        {
            // A difference is a child of t when, on a side present in both, its path Tail equals
            // t's path. && binds tighter than ||, so each side is tested on its own.
            return differences.Where(x =>
                x.First != null && t.First != null && pathComparer.Equals(x.First.First.Tail, t.First.First) || x.Second != null && t.Second != null && pathComparer.Equals(x.Second.First.Tail, t.Second.First)
                );
        }

        public override IEnumerable<Pair<Pair<LinkedList<int>, T>, Pair<LinkedList<int>, T>>> TopNodes
        {

            get
            {
                System.Func<Pair<LinkedList<int>, T>,bool> isTopNode = x => x != null && x.First.Tail == null;
                // A difference is a top node if either present side has a path whose Tail is null.
                return differences.Where(x => isTopNode(x.First) || isTopNode(x.Second));
            }
            // Assignments have no effect; top nodes are always derived from the differences list.
            set
            {
            }
        }

        private bool AddedOnly(Pair<Pair<LinkedList<int>, T>, Pair<LinkedList<int>, T>> element)
        {
            return element.First == null;
        }

        private void AddCorresponding(LinkedList<int> path1, T element1, LinkedList<int> path2, T element2)
        {
            differences.Add(Create(Create(path1, element1), Create(path2, element2)));
        }

        private void AddMissing(LinkedList<int> path, T element)
        {
            // The node exists only in the first forest, so the second side is null; the cast gives
            // that null a type so Create's V can be inferred.
            differences.Add(Create(Create(path, element), (Pair<LinkedList<int>, T>)null));
        }

        private void AddAdded(LinkedList<int> path, T element)
        {
            differences.Add(Create((Pair<LinkedList<int>, T>)null, Create(path, element)));
        }

        private static Pair<K, V> Create<K, V>(K first, V second)
        {
            return new Pair<K, V>(first, second);
        }

        #endregion Methods
    }
}
