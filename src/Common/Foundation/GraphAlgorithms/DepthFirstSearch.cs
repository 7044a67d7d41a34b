#region using


using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.FundamentalTypes;

#endregion using

namespace torneTec.Common.Foundation.GraphAlgorithms
{
    /// <summary>
    /// A DepthFirstSearch traverser for graphs and forests.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DepthFirstSearch<T> : IVoidFunctor<IForest<T>>, IVoidFunctor<IForest<T>, IEnumerable<T>>
    {
        #region fields and properties
        public VoidFunctor<T, T> LeafVisit;
        public Functor<T, T, bool> PreVisit;
        public Functor<T, T, T, bool> IntermediateVisit;
        public VoidFunctor<T> PostVisit;
        public VoidFunctor<T, T> ReVisit;
        private VoidFunctor<T, T, IReadSet<T>> m_LoopDetectedFunctor;
        private Functor<IReadSet<T>, bool> isTerminateFunctor;
        private Functor<Pair<IReadSet<T>, IChangeSet<T>>> createQuerySetFunctor;
        private Functor<Pair<IReadSet<T>, IChangeSet<T>>> createPathSetFunctor;
        #endregion fields

        #region visited nodes
        /// <summary>
        /// Determine the set of nodes visited in the given forest.
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public static IReadSet<T> DetermineVisitedNodes(IForest<T> f)
        {
            return DetermineVisitedNodes(f, f.TopNodes);
        }

        /// <summary>
        /// Determine the set of nodes visited in the given forest starting at the given start nodes.
        /// </summary>
        /// <param name="f"></param>
        /// <param name="startNodes"></param>
        /// <returns></returns>
        public static IReadSet<T> DetermineVisitedNodes(IForest<T> f, IEnumerable<T> startNodes)
        {
            // Leaves are recorded in LeafVisit and inner nodes in PostVisit, so every node reached
            // is added once; nodes skipped by PreVisit are not added.
            Set<T> visited = new Set<T>();
            DepthFirstSearch<T> dfs = new DepthFirstSearch<T>
            {
                LeafVisit = delegate(T t, T p)
                    {
                        visited.Add(t);
                    },
                PostVisit = delegate (T t)
                {
                    visited.Add(t);
                }
            };
            dfs.Apply(f, startNodes);
            return visited;
        }

        public static IReadSet<T> DetermineVisitedNodes(IForest<T> f, IEnumerable<T> startNodes, long maxVisited)
        {
            return DetermineVisitedNodes(f, startNodes, maxVisited, true, true);
        }

        public static IReadSet<T> DetermineVisitedNodes(IForest<T> f, IEnumerable<T> startNodes, long maxVisited,
            bool includeLeaves, bool includeNonLeaves)
        {
            Set<T> visited = new Set<T>();
            DepthFirstSearch<T> dfs = new DepthFirstSearch<T>
            {
                LeafVisit = delegate (T t, T p)
                {
                    if (includeLeaves)
                    {
                        visited.Add(t);
                    }
                },
                PostVisit = delegate (T t)
                {
                    if (includeNonLeaves)
                    {
                        visited.Add(t);
                    }
                }
            };
            var terminated = false;
            // A negative maxVisited disables the limit.
            if (maxVisited >= 0)
            {
                dfs.IsTerminateFunctor = delegate (IReadSet<T> rS)
                {
                    // The check runs after a node is added, so with maxVisited 3 the traversal
                    // stops when the fourth node is seen.
                    if (rS.Count > maxVisited)
                    {
                        terminated = true;
                        return true;
                    }
                    return false;
                };
            }
            dfs.Apply(f, startNodes);
            if (terminated)
            {
                // Null signals the limit was exceeded, distinct from an empty set when nothing was
                // reached.
                return null;
            }
            return visited;
        }

        #endregion visited nodes

        /// <summary>
        /// Constructor
        /// </summary>
        public DepthFirstSearch()
        {
            // Default sets are created so Apply always has visited and path sets unless the caller
            // supplies others.
            SetCreateQuerySetFunctor(null);
            SetCreatePathSetFunctor(null);
        }

        /// <summary>
        /// Functor that is invoked if a path traversed contains a loop.
        /// </summary>
        public VoidFunctor<T, T, IReadSet<T>> LoopDetectedFunctor
        {
            get { return m_LoopDetectedFunctor; }
            set { m_LoopDetectedFunctor = value; }
        }

        /// <summary>
        /// Functor that is invoked with the parent and the node if a path traversed contains a loop.
        /// </summary>
        public VoidFunctor<T, T> LoopDetected
        {
            set
            {
                // Wraps the two-argument callback, dropping the path set; assigning null clears
                // the loop handler.
                LoopDetectedFunctor = value == null ? (VoidFunctor<T, T, IReadSet<T>>) null :
                    delegate(T t1, T t2, IReadSet<T> rS)
                        {
                            value(t1, t2);
                        };
            }
        }

        /// <summary>
        /// Specify this functor to stop traversal after the functor evaluates to true.
        /// If this functor is not given, the whole graph will be traversed.
        /// </summary>
        public Functor<IReadSet<T>, bool> IsTerminateFunctor
        {
            set { isTerminateFunctor = value; }
        }

        public void SetCreateQuerySetFunctor(Functor<Pair<IReadSet<T>, IChangeSet<T>>> f)
        {
            if (f == null)
            {
                f = delegate
                    {
                        Set<T> set = new Set<T>();
                        // The same set object serves as both the query and change view, so
                        // additions are immediately visible to lookups.
                        return new Pair<IReadSet<T>, IChangeSet<T>>(set, set);
                    };
            }
            createQuerySetFunctor = f;
        }

        public void SetCreatePathSetFunctor(Functor<Pair<IReadSet<T>, IChangeSet<T>>> f)
        {
            if (f == null)
            {
                f = delegate
                    {
                        Set<T> set = new Set<T>();
                        return new Pair<IReadSet<T>, IChangeSet<T>>(set, set);
                    };
            }
            createPathSetFunctor = f;
        }

        public void Apply(IForest<T> f)
        {
            Apply(f, f.TopNodes);
        }

        /// <summary>
        /// Performs depth-first search starting at each of the given start nodes.
        /// All searches share one set of visited nodes and one set of nodes on the current path.
        /// </summary>
        /// <param name="f"></param>
        /// <param name="startNodes"></param>
        public void Apply(IForest<T> f, IEnumerable<T> startNodes)
        {
            // A null forest or start list makes the call a no-op rather than an error.
            if (f == null || startNodes == null)
            {
                return;
            }
            // Sets are created per Apply call, so separate calls do not share visited state, while
            // the start nodes within one call do.
            Pair<IReadSet<T>, IChangeSet<T>> visitedPair = createQuerySetFunctor();
            Pair<IReadSet<T>, IChangeSet<T>> pathPair = createPathSetFunctor();
            foreach (T node in startNodes)
            {
                // Start nodes receive default(T) as parent.
                this.Apply(f, node, default(T), visitedPair.First, visitedPair.Second, pathPair.First, pathPair.Second);
            }
        }

        /// <summary>
        /// Performs depth-first search from the given node.
        /// This method is itself recursive.
        /// </summary>
        /// <list type="bullet">
        /// <item>If queryPath contains the node, the LoopDetectedFunctor is called and the method exits.</item>
        /// <item>If queryVisited contains the node, ReVisit is called and the method exits.</item>
        /// <item>Otherwise the node is added to setVisited.</item>
        /// <item>If the IsTerminateFunctor is set and returns true, the traversal ends.</item>
        /// <item>A node without children is passed to LeafVisit.</item>
        /// <item>Otherwise PreVisit may skip the node; else the node is added to setPath,
        /// the children are searched recursively (IntermediateVisit may skip a child),
        /// PostVisit is called and the node is removed from setPath again.</item>
        /// </list>
        /// <param name="f"></param>
        /// <param name="node"></param>
        /// <param name="parent"></param>
        /// <param name="queryVisited">The set used to check if a node was visited.
        /// This parameter may be null.</param>
        /// <param name="setVisited">The set used to record that a node was visited.
        /// This parameter may be null.</param>
        /// <param name="queryPath">The set used to check if a node is at the current path.
        /// Loop detection is turned off if it is null.</param>
        /// <param name="setPath">The set used to record that a node is at the current path.
        /// This parameter may be null.</param>
        public void Apply(IForest<T> f, T node, T parent,
            IReadSet<T> queryVisited, IChangeSet<T> setVisited,
            IReadSet<T> queryPath, IChangeSet<T> setPath)
        {
            // The path check comes before the visited check so a back edge is reported as a loop
            // rather than as a revisit.
            if (queryPath != null && queryPath.IsIn(node))
            {
                var func = LoopDetectedFunctor;
                if (func != null)
                {
                    func(parent, node, queryPath);
                }
                return;
            }
            if (queryVisited != null && queryVisited.IsIn(node))
            {
                if (ReVisit != null)
                {
                    ReVisit(node, parent);
                }
                return;
            }
            if (setVisited != null)
            {
                // The node is marked visited before its children are enumerated, so a node reached
                // again through another branch triggers ReVisit instead of being walked twice.
                setVisited.Add(node);
            }
            // The terminate functor receives the query set, not the change set; with the default
            // sets both are the same object, so the count includes this node.
            if (isTerminateFunctor != null && isTerminateFunctor(queryVisited))
            {
                return;
            }
            var enumerator = f.Children(node).GetEnumerator();
            // A node is a leaf exactly when its first MoveNext fails; the same enumerator then
            // continues with the remaining children, so Children is enumerated only once.
            if (!enumerator.MoveNext())
            {
                var func = LeafVisit;
                if (func != null)
                {
                    func(node, parent);
                }
                return;
            }
            var preVisit = PreVisit;
            // A node rejected by PreVisit is still marked visited but gets no PostVisit and its
            // children are not walked.
            if (preVisit != null && !preVisit(node, parent))
            {
                return;
            }
            if (setPath != null)
            {
                // The node enters the path only after the leaf and PreVisit checks, since only a
                // node with children can close a loop.
                setPath.Add(node);
            }
            try
            {
                var previous = enumerator.Current;
                Apply(f, enumerator.Current, node, queryVisited, setVisited, queryPath, setPath);
                var intermediateVisit = IntermediateVisit;
                T current;
                while (enumerator.MoveNext())
                {
                    // Termination is checked only between children; the first child is always
                    // searched once the node is entered.
                    if (isTerminateFunctor != null && isTerminateFunctor(queryVisited))
                    {
                        break;
                    }
                    current = enumerator.Current;
                    // IntermediateVisit sees the last child actually searched, not the preceding
                    // one in order, because previous only advances when a child is accepted.
                    if (intermediateVisit == null || intermediateVisit(node, previous, current))
                    {
                        previous = current;
                        Apply(f, enumerator.Current, node, queryVisited, setVisited, queryPath, setPath);
                    }
                }
                var postVisitFunctor = PostVisit;
                if (postVisitFunctor != null)
                {
                    postVisitFunctor(node);
                }
            }
            finally
            {
                // The finally block keeps the path set consistent even if a callback or child
                // search throws.
                if (setPath != null)
                {
                    setPath.Remove(node);
                }
            }
        }
    }
}
