/*
 * Compares two sequences under an equality comparer and reports, through callbacks, each pair of
 * indices whose elements match, each element found only in the first sequence (missing) and each
 * found only in the second (added). The forest overload runs this flat comparison on the top nodes
 * and recurses from every callback into the children. Matched pairs compare both child lists,
 * while a missing or added node compares its children against an empty side, so its whole subtree
 * is reported the same way. Index paths are built on the way down and passed to the user
 * callbacks, and a private parameter object carries the forests, comparer and callbacks through
 * the recursion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
namespace torneTec.Common.Foundation.GraphAlgorithms
{
    using torneTec.Common.Foundation.BasicDataStructures.Containers;

    /// <summary>
    /// This class is used to create a comparison of two trees or enumbles of objects
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class CompareGraphs
    {
        #region Method being used if the whole graphs or enumerables are known.

        /// <summary>
        /// Compares the two passed graphs.
        /// </summary>
        /// <typeparam name="T">The object type of the tree.</typeparam>
        /// <param name="eN1">The first tree node. If null only added can be called</param>
        /// <param name="eN2">The second tree node. If null only missing can be called</param>
        /// <param name="comparer">Function for comparing or null if Equals should be used for comparison.</param>
        /// <param name="corresponding">Functor that is called when the specified nodes are corresponding to each other for eNa[Index1] eNb[Index2].</param>
        /// <param name="missing">Functor that is caled when a node in eN1 is missing in eN2.</param>
        /// <param name="added">Functor that is called when a node in eN2 is missing in eN1.</param>
        public static void Compare<T>(IEnumerable<T> eN1, IEnumerable<T> eN2, IEqualityComparer<T> comparer,
            VoidFunctor<int, T, int, T> corresponding,
            VoidFunctor<int, T> missing,
            VoidFunctor<int, T> added)
        {
            // Null arguments become the default comparer, empty sequences and no-op callbacks, so
            // later code never needs a null check.
            comparer = comparer ?? EqualityComparer<T>.Default;
            eN1 = eN1 ?? Enumerable.Empty<T>();
            eN2 = eN2 ?? Enumerable.Empty<T>();
            missing = missing ?? Default;
            added = added ?? Default;
            corresponding = corresponding ?? Default;




            // Maps each distinct element to the ascending indices of its occurrences, e.g. [a, b,
            // a] gives a -> {0, 2} and b -> {1}.
            var firstElementIndexMapping = CreateDictionary(comparer, eN1);
            var secondElementIndexMapping = CreateDictionary(comparer, eN2);

            // Both sequences are enumerated several times here, so the indices only line up if
            // every pass yields the same elements in the same order.
            var commonElements = new HashSet<T>(eN1, comparer);
            commonElements.IntersectWith(eN2);
            foreach (var element in commonElements)
            {
                // The dictionaries use the same comparer, so a common element always finds its
                // group in both.
                var list1 = firstElementIndexMapping[element];
                var list2 = secondElementIndexMapping[element];
                // Occurrences at the same position are matched first; for [a, b, a] against [a, a,
                // c], a is matched at index 0 with index 0.
                var sameIndex = new HashSet<int>(list1.Intersect(list2));
                foreach (var index in sameIndex)
                {
                    // The key of each group is the first occurrence under the comparer, so the
                    // reported element can be a different object from the one at that index.
                    corresponding(index, list1.Key, index, list2.Key);
                }
                // Leftover occurrences are paired in ascending order; in the example a at 2 pairs
                // with a at 1, and any surplus on one side is reported as missing or added.
                using (var enumerator1 = list1.Where(x => !sameIndex.Contains(x)).GetEnumerator())
                using (var enumerator2 = list2.Where(x => !sameIndex.Contains(x)).GetEnumerator())
                {
                    var l = enumerator1.MoveNext();
                    var m = enumerator2.MoveNext();
                    // The non-short-circuit operators and the two MoveNext calls at the end of
                    // every round keep both enumerators advancing in step until both are
                    // exhausted.
                    while (l | m)
                    {
                        if (l & m)
                        {
                            corresponding(enumerator1.Current, list1.Key, enumerator2.Current, list2.Key);
                        }
                        if (l && !m)
                        {
                            missing(enumerator1.Current, list1.Key);
                        }
                        if (!l & m)
                        {
                            added(enumerator2.Current, list2.Key);
                        }
                        l = enumerator1.MoveNext();
                        m = enumerator2.MoveNext();
                    }
                }
            }
            // Elements absent from eN2 are reported at every index where they occur in eN1, e.g. b
            // at 1.
            var firstExceptSecond = new HashSet<T>(eN1, comparer);
            firstExceptSecond.ExceptWith(eN2);
            foreach (var grouping in firstExceptSecond.Select(x => firstElementIndexMapping[x]))
            {
                foreach (var index in grouping)
                {
                    missing(index, grouping.Key);
                }
            }
            // Elements absent from eN1 are reported at every index where they occur in eN2, e.g. c
            // at 2.
            var secondExceptFirst = new HashSet<T>(eN2, comparer);
            secondExceptFirst.ExceptWith(eN1);
            foreach (var grouping in secondExceptFirst.Select(x => secondElementIndexMapping[x]))
            {
                foreach (var index in grouping)
                {
                    added(index, grouping.Key);
                }
            }
        }
        static Dictionary<T, IGrouping<T, int>> CreateDictionary<T>(IEqualityComparer<T> comparer, IEnumerable<T> eN)
        {
            var counter = CreateCounter();
            // Select is lazy, so the counter runs once per element while GroupBy enumerates,
            // numbering elements 0, 1, 2 in sequence order.
            return eN.Select(x => new { Item = x, Index = counter() })
            .GroupBy(x => x.Item, x => x.Index, comparer)
            .ToDictionary(x => x.Key, x => x, comparer);
        }

        /// <summary>
        /// Each call creates its own captured count, so the numbering starts at zero for each
        /// sequence.
        /// </summary>
        static Functor<int> CreateCounter()
        {
            var count = 0;
            return () => count++;
        }

        /// <summary>
        /// Stands in for a null callback; the overload is chosen by the delegate type it converts
        /// to.
        /// </summary>
        static void Default<T>(int n, T t, int n2, T t2)
        {
        }

        static void Default<T>(int n, T t)
        {
        }
        #endregion
        #region Method being used of the graphs contain children and are graphs.

        /// <summary>
        /// Compares the two trees.
        /// </summary>
        /// <typeparam name="T">The object type of the tree.</typeparam>
        /// <param name="forest1">The first tree node.</param>
        /// <param name="forest2">The second tree node.</param>
        /// <param name="comparer">Function for comparing or null if Equals should be used for comparison.</param>
        /// <param name="corresponding">Functor that is called when the nodes are corresponding to each other for Parent1[Path1] and Parent1[Path1].</param>
        /// <param name="missing">Functor that is caled when a node in forest1 is missing.</param>
        public static void Compare<T>(IEnumerable<T> en1, IForest<T> forest1, IEnumerable<T> en2, IForest<T> forest2, IEqualityComparer<T> comparer,
            VoidFunctor<LinkedList<int>, T, LinkedList<int>, T> corresponding,
            VoidFunctor<LinkedList<int>, T> missing,
            VoidFunctor<LinkedList<int>, T> added)
        {
            // The top level uses the same null handling as the flat overload.
            comparer = comparer ?? EqualityComparer<T>.Default;
            en1 = en1 ?? Enumerable.Empty<T>();
            en2 = en2 ?? Enumerable.Empty<T>();
            corresponding = corresponding ?? Default;
            missing = missing ?? Default;
            added = added ?? Default;

            // A null forest becomes one with no top nodes and no children, so the recursion can
            // call Children on it freely.
            forest1 = EnsureNotNull(forest1);
            forest2 = EnsureNotNull(forest2);
            // Null paths mark the top level; the first Cons builds a one-index path.
            LinkedList<int> path1 = null;
            LinkedList<int> path2 = null;
            var parameters = new ForestCompareParameters<T>(forest1, forest2, comparer, corresponding, missing, added);

            // Each flat result is routed through a helper that extends the path, calls the user
            // callback and then recurses into the children.
            Compare(en1, en2, comparer,
                (index1, element1, index2, element2) => Corresponding(path1, index1, element1, path2, index2, element2, parameters),
                (index1, element1) => Missing(path1, index1, element1, parameters),
                (index1, element1) => Added(path2, index1, element1, parameters)
                );
        }

        static IForest<T> EnsureNotNull<T>(IForest<T> forest)
        {
            return forest ?? new FunctorBasedForest<T>(Enumerable.Empty<T>) { ChildNodesFunctor = x => Enumerable.Empty<T>() };
        }



        /// <summary>
        /// Forest1 is not consulted here: the children of an added node are compared against
        /// nothing, so each of them is reported as added in turn.
        /// </summary>
        static void Added<T>(LinkedList<int> path2, int index, T element, ForestCompareParameters<T> parameters)
	    {
		    LinkedList<int> path1 = null;
		    var path = Cons(index, path2);
		    parameters.Added(path, element);
		    CompareEnumerables(null, parameters.Forest2.Children(element), path1, path, parameters);
	    }

	    /// <summary>
	    /// Mirrors Added: every descendant of a missing node is reported as missing, with paths
	    /// built only on the first side.
	    /// </summary>
	    static void Missing<T>(LinkedList<int> path1, int index, T element, ForestCompareParameters<T> parameters)
	    {
		    var path = Cons(index, path1);
		    parameters.Missing(path, element);
		    LinkedList<int> path2 = null;
		    CompareEnumerables(parameters.Forest1.Children(element), null, path, path2, parameters);
	    }

	    /// <summary>
	    /// The user callback is called for the parent before its children, so callbacks arrive in
	    /// pre-order.
	    /// </summary>
	    static void Corresponding<T>(LinkedList<int> path1, int parentIndex1, T parentElement1, LinkedList<int> path2, int parentIndex2, T parentElement2, ForestCompareParameters<T> parameters)
	    {
		    var childPath1 = Cons(parentIndex1, path1);
		    var childPath2 = Cons(parentIndex2, path2);
		    parameters.Corresponding(childPath1, parentElement1, childPath2, parentElement2);
		    var children1 = parameters.Forest1.Children(parentElement1);
		    var children2 = parameters.Forest2.Children(parentElement2);
		    // Children follows no visited set, so the recursion ends only when the forests contain
		    // no cycles.
		    CompareEnumerables(children1, children2, childPath1, childPath2, parameters);
	    }

	    /// <summary>
	    /// The null child lists from Added and Missing become empty sequences inside the flat
	    /// Compare.
	    /// </summary>
	    static void CompareEnumerables<T>(IEnumerable<T> children1, IEnumerable<T> children2, LinkedList<int> consPath1, LinkedList<int> consPath2, ForestCompareParameters<T> parameters)
	    {
		    Compare(children1, children2, parameters.Comparer,
		        (index1, element1, index2, element2) => Corresponding(consPath1, index1, element1, consPath2, index2, element2, parameters),
                (index, element) => Missing(consPath1, index, element, parameters),
                (index, element) => Added(consPath2, index, element, parameters)                
		        );
	    }

	    /// <summary>
	    /// Builds a new path from the index and the parent path, so sibling paths share the parent
	    /// path without copying it.
	    /// </summary>
	    static LinkedList<T> Cons<T>(T e1, LinkedList<T> path1)
		{
			return new LinkedList<T>(e1, path1);
		}

		/// <summary>
		/// No-op callbacks used at the forest level when the caller passes null.
		/// </summary>
		static void Default<T>(LinkedList<int> path1, T e1, LinkedList<int> path2, T e2)
		{
		}

		static void Default<T>(LinkedList<int> path, T e1)
		{
		}

		#endregion
		#region Helper Class

		/// <summary>
		/// Holds the forests, comparer and user callbacks read-only, so every recursion level
		/// shares one object instead of passing six arguments.
		/// </summary>
		private class ForestCompareParameters<T>
		{
			private readonly IForest<T> forest1;
			private readonly IForest<T> forest2;
			private readonly IEqualityComparer<T> comparer;
			private readonly VoidFunctor<LinkedList<int>, T, LinkedList<int>, T> corresponding;
			private readonly VoidFunctor<LinkedList<int>, T> missing;
            private readonly VoidFunctor<LinkedList<int>, T> added;

			public ForestCompareParameters(IForest<T> forest1, IForest<T> forest2, IEqualityComparer<T> comparer, VoidFunctor<LinkedList<int>, T, LinkedList<int>, T> corresponding, VoidFunctor<LinkedList<int>, T> missing,VoidFunctor<LinkedList<int>, T> added)
			{
				this.forest1 = forest1;
				this.forest2 = forest2;
				this.comparer = comparer;
				this.corresponding = corresponding;
				this.missing = missing;
				this.added=added;
			}

            public VoidFunctor<LinkedList<int>, T> Added
            {
                get { return added; }
            }
			public VoidFunctor<LinkedList<int>, T> Missing
			{
				get { return missing; }
			}

			public VoidFunctor<LinkedList<int>, T, LinkedList<int>, T> Corresponding
			{
				get { return corresponding; }
			}

			public IEqualityComparer<T> Comparer
			{
				get { return comparer; }
			}

			public IForest<T> Forest2
			{
				get { return forest2; }
			}

			public IForest<T> Forest1
			{
				get { return forest1; }
			}
		}


		#endregion
	}
}
