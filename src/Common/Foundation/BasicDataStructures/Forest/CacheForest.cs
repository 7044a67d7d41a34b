using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using System.Runtime.InteropServices;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructures.Containers;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    /// <summary>
    /// CacheForest
    /// This class extends a BasicForest. It provides methods for traversal of the cached forest,
    /// i.e. methods of the BasicForest are overridden to access the cache forest.
    /// This class can be used in two ways
    /// - one to cache a ToolAccess which is accessed frequently, complex to evaluate or to prevent 
    ///   that tools get loaded/activated
    /// - two to drop a tool from ToolAccess. To achieve this CacheForest should be provided with the
    ///   ToolAccess as cached one. Via a filter notifier the vendor tool is set up to be filtered out
    ///   from the Notifier's children. All modifications are in the CacheForest, the ToolAcess is 
    ///   untouched.
    /// </summary>
    /// <typeparam name="T">Type of a GIS node, i.e. IGraphicalItem</typeparam>
    [ComVisible(false)]
    public partial class CacheForest<T>
        : BasicForest<T>
    {
        /// <summary>
        /// Cache entry for one node's children. Children is null when only leaf-ness is known, so a
        /// later Children call must still ask the cached forest.
        /// </summary>
        private class CachedChildren
        {
            public bool IsLeaf
            {
                get;
                private set;
            }

            public IEnumerable<T> Children
            {
                get;
                private set;
            }

            /// <summary>
            /// The list is kept as given and IsLeaf is derived from it. An empty list means a known
            /// leaf with known, empty children.
            /// </summary>
            public CachedChildren(IList<T> children)
            {
                Children = children;
                IsLeaf = !children.Any();
            }

            /// <summary>
            /// Records only the leaf flag. A leaf gets an empty child sequence, which is complete
            /// by definition. A non-leaf gets null, meaning its children have not been fetched yet.
            /// </summary>
            public CachedChildren(bool isLeaf)
            {
                Children = isLeaf ? System.Linq.Enumerable.Empty<T>() : null;
                IsLeaf = isLeaf;
            }
        }

        #region members
        /// <summary>
        /// timestamp counter
        /// Whenever nodes/children are deleted from m_TopNodes or m_Children dicitionary
        /// the timestamp counter is incremented. This time stamp counter allows to identify
        /// modifications of the nodes/children information without looking into the dictionary
        /// </summary>
        private long m_TimeStamp = 0;

        /// <summary>
        /// The cached forest
        /// This Forest can be modified. Therfore the new children add/del and the change of youngest child
        /// have to get informed about changes
        /// </summary>
        private IForest<T> m_Cached;

        /// <summary>
        /// m_TopNodes:
        /// holds top nodes of subtree
        /// </summary>
        private IList<T> m_TopNodes;

        /// <summary>
        /// Flag used by LazyInitializer together with m_TopNodes. Both must be reset together, or
        /// the stale list is kept as if it were still valid.
        /// </summary>
        private bool m_TopNodesInitialized;

        /// <summary>
        /// m_TopNodesSet:
        /// gives fast access to top nodes of subtree
        /// </summary>
        private Set<T> m_TopNodesSet;

        private bool m_TopNodesSetInitialized;

        /// <summary>
        /// Dictionary holds all children (list)
        /// </summary>
        private ExtendedDictionary<T, CachedChildren> m_Children;

        private bool eventHandlerConnected = false;

        /// <summary>
        /// Built over a weak reference to this instance, so the cached forest's event subscription
        /// does not keep this cache alive.
        /// </summary>
        private readonly VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> eventHandler;

        private readonly IEqualityComparer<T> equalityComparer;
        #endregion

        private object lockObject = new object();

        #region construction, destruction
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="cached">With cached forest</param>
        public CacheForest(IForest<T> cached) : this(cached, EqualityComparer<T>.Default) { }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="cached">With cached forest</param>
        public CacheForest(IForest<T> cached, IEqualityComparer<T> eC)
        {
            // Takes a counted reference on the cached forest. It is released again in Dispose by
            // replacing it with null.
            DisposableBase.ReplaceAndReferenceCount(ref m_Cached, cached);
            // Keys use the same comparer as the top node set, so lookups and invalidation agree on
            // node identity.
            m_Children
                = new ExtendedDictionary<T, CachedChildren>(
                eC,
                null,
                false,
                false);
            eventHandler = EventHandlerHelper
                .Create<IForest<T>, ForestChangedEventArgs<T>, CacheForest<T>>(
                (forest, eventArgs, weakThis) =>
                InvalidateCache(forest, eventArgs,weakThis), this);

            equalityComparer = eC;
        }
        #endregion construction, destruction

        #region access to members
        /// <summary>
        /// Cached
        /// Get cached (subtree) forest
        /// </summary>
        public IForest<T> Cached
        {
            get
            {
                return m_Cached;
            }
        }

        /// <summary>
        /// CachedNodes
        /// Enumerate all childen nodes, which are cached.
        /// Useful to get an idea of how many nodes are cached at the moment.
        /// </summary>
        public IEnumerable<T> CachedNodes
        {
            get
            {
                // Returns a snapshot copy, so callers can enumerate it while events keep modifying
                // the dictionary.
                lock (m_Children)
                {
                    return m_Children.Keys.ToList();
                }
            }
        }

        /// <summary>
        /// HasCachedChildren
        /// Finds out if List of children is known and sets reference if list exists
        /// </summary>
        /// <param name="parent">to be looked for in m_Children</param>
        /// <param name="children">children list if list is known, out param</param>
        /// <returns>true: children list is known, false: children list not known</returns>
        public bool HasCachedChildren(T parent, out IEnumerable<T> children)
        {
            lock (m_Children)
            {
                CachedChildren cachedChildren;
                if (m_Children.TryGetValue(parent, out cachedChildren))
                {
                    children = cachedChildren.Children;
                    // A null child list means only leaf-ness is cached, which counts as unknown
                    // here.
                    if (children == null)
                    {
                        children = System.Linq.Enumerable.Empty<T>();
                        return false;
                    }
                    return true;
                }
            }
            children = System.Linq.Enumerable.Empty<T>();
            return false;
        }

        /// <summary>
        /// IsCachedTopNode
        /// Checks against the already cached top nodes only, without evaluating the cached forest
        /// </summary>
        /// <param name="topNode"></param>
        /// <returns></returns>
        public bool IsCachedTopNode(T topNode)
        {
            // Reads the field once into a local, so a concurrent reset to null between the check
            // and the use cannot throw.
            Set<T> done = this.m_TopNodesSet; // do not make it volatile in order to keep things thread safe and abstract
            if (done != null)
            {
                return done.IsIn(topNode);
            }

            // Falls back to a linear search of the top node list when the set has not been built
            // yet. Neither path loads anything from the cached forest.
            IList<T> set = this.m_TopNodes; // do not make it volatile in order to keep things thread safe and abstract
            return set != null && set.Any(a => equalityComparer.Equals(a, topNode));
        }

        public bool IsTopNode(T topNode)
        {
            bool cacheHit;
            return IsTopNode(topNode, out cacheHit);
        }
        
        public bool IsTopNode(T topNode, out bool cacheHit)
        {
            // Stays true unless the initializer lambda actually runs, so the out value tells
            // whether this call populated the set.
            bool cacheHitTmp = true;
            Set<T> done = LazyInitializer.EnsureInitialized(ref m_TopNodesSet, ref m_TopNodesSetInitialized, ref lockObject, () =>
            {
                cacheHitTmp = false;
                return InitializeTopNodesSet();
            });
            cacheHit = cacheHitTmp;
            // Null means an invalidation cleared the set between the flag check and the read
            // inside EnsureInitialized, so the lookup is repeated and builds the set again.
            if (done == null)
                return IsTopNode(topNode, out cacheHit);
            return done.IsIn(topNode);
        }

        private Set<T> InitializeTopNodesSet()
        {
            // Reading TopNodes may itself populate m_TopNodes. Both share lockObject, which is
            // reentrant for the same thread.
            return new Set<T>(equalityComparer) { TopNodes };
        }
        #endregion

        #region reaction to events
        /// <summary>
        /// ResetEventKnowledge
        /// (re)Connects the cached forest to event source of
        /// the cached forest.
        /// In addition its called at reset of this forest
        /// for eventsource of this forest to (re)connect remote events
        /// </summary>
        public override void ResetEventKnowledge()
        {
            // Clears every cached part under both locks, in the same lock order as the other
            // methods (lockObject, then m_Children), so that deadlock is avoided.
            lock (lockObject)
            {
                m_TopNodes = null;
                m_TopNodesInitialized = false;
                m_TopNodesSet = null;
                m_TopNodesSetInitialized = false;
                lock (m_Children)
                {
                    // Incremented on every removal, so observers can detect changes without
                    // comparing the dictionary contents.
                    ++m_TimeStamp;
                    m_Children.Clear();
                }
            }
            if (m_Cached is BasicForest<T>)
            {
                (m_Cached as BasicForest<T>).ResetEventKnowledge();
            }
            base.ResetEventKnowledge();
        }

        /// <summary>
        /// Dispose
        /// Clears internal cache
        /// </summary>
        public override void Dispose()
        {
            lock (lockObject)
            {
                // Events are removed before the cached forest is released, so no invalidation
                // callback runs against a released source.
                RemoveEvents();
                DisposableBase.ReplaceAndReferenceCount(ref m_Cached, null);
                m_TopNodes = null;
                m_TopNodesInitialized = false;
                m_TopNodesSet = null;
                m_TopNodesSetInitialized = false;
                // The field is set to null before the old dictionary is disposed. Any later call
                // that locks m_Children will throw.
                var temp = m_Children;
                m_Children = null;
                if (temp != null)
                {
                    temp.Dispose();
                }
            }
            base.Dispose();
        }
        #endregion reaction to events

        #region public interface
        /// <summary>
        /// TopNodes
        /// Top level nodes of dynamic subtree forest to filter
        /// In fact, the cached explorer interface returns the top level nodes of
        /// the parent. Therefore this method sees whether the top nodes are cached
        /// or not, returns the cached ones or connects to the subtree forest and
        /// populates the cache.
        /// </summary>
        public override IEnumerable<T> TopNodes
        {
            get
            {
                bool cacheHit;
                return GetTopNodes(out cacheHit);
            }
        }

        public IEnumerable<T> GetTopNodes(out bool cacheHit)
        {
            bool cacheHitTmp = true;
            // Thread-safe lazy load. Concurrent callers run the initializer at most once until the
            // flag is reset by an invalidation.
            IList<T> topNodes = LazyInitializer.EnsureInitialized(ref m_TopNodes, ref m_TopNodesInitialized, ref lockObject, () =>
            {
                cacheHitTmp = false;
                return InitializeTopNodes();
            });
            cacheHit = cacheHitTmp;
            // Null means an invalidation cleared the list between the flag check and the read
            // inside EnsureInitialized, so the load is repeated.
            if (topNodes == null)
                return GetTopNodes(out cacheHit);
            return topNodes;
        }

        private IList<T> InitializeTopNodes()
        {
            // Subscribes before reading, so a change that happens during the read still
            // invalidates the freshly cached list.
            EnsureEvents();
            return new List<T>(Cached.TopNodes);
        }

        /// <summary>
        /// Children(t)
        /// Cache either children from cache or from ToolAccess, cache a list of children
        /// for each request, children() returns a list of children for each request.
        /// Method performs lazy initialization to be used in by a property
        /// Check if Forest is cache to happen before everything else
        /// Local m_Cached may be undefined
        /// </summary>
        /// <param name="t">QueryPath for which children have to be found</param>
        /// <returns>List of children for each query t</returns>
        public override IEnumerable<T> Children(T t)
        {
            bool cacheHit;
            return Children(t, out cacheHit);
        }

        public IEnumerable<T> Children(T t, out bool cacheHit)
        {
            // Fast path under m_Children only. An entry created by IsLeaf with null children falls
            // through to a real fetch.
            lock (m_Children)
            {
                CachedChildren cachedChildren;
                if (m_Children.TryGetValue(t, out cachedChildren))
                {
                    var tmpChildren = cachedChildren.Children;
                    if (tmpChildren != null)
                    {
                        cacheHit = true;
                        return tmpChildren;
                    }
                }
            }
            // The miss path is serialized on lockObject, so an invalidation event cannot
            // interleave between the fetch and the store. Concurrent misses for the same node may
            // each fetch, and the last one wins.
            lock (lockObject)
            {
                EnsureEvents();
                var cachedChildren = new CachedChildren(
                        new List<T>(Cached.Children(t)));
                lock (m_Children)
                {
                    m_Children[t] = cachedChildren;
                }
                cacheHit = false;
                return cachedChildren.Children;
            }
        }

        public override IEnumerable<IEnumerable<T>> Children(IEnumerable<T> eN)
        {
            bool cacheHit;
            return Children(eN, out cacheHit);
        }

        /// <summary>
        /// cacheHits is true if any single lookup hit, not all of them. An empty input gives false
        /// and an empty result.
        /// </summary>
        public IEnumerable<IEnumerable<T>> Children(IEnumerable<T> eN, out bool cacheHits)
        {
            cacheHits = false;
            var result = System.Linq.Enumerable.Empty<IEnumerable<T>>();
            foreach (var item in eN)
            {
                bool cacheHit;
                result = result.Append(Children(item, out cacheHit));
                cacheHits = cacheHits || cacheHit;
            }
            return result;
        }

        public override bool IsLeaf(T t)
        {
            bool cacheHit;
            return IsLeaf(t, out cacheHit);
        }
        public bool IsLeaf(T t, out bool cacheHit)
        {
            lock (m_Children)
            {
                CachedChildren cachedChildren;
                if (m_Children.TryGetValue(t, out cachedChildren))
                {
                    cacheHit = true;
                    return cachedChildren.IsLeaf;
                }
            }
            lock (lockObject)
            {
                EnsureEvents();
                // Stores only the leaf flag. Children stay unfetched, so IsLeaf does not force
                // child enumeration.
                var cachedChildren = Cached.IsLeaf(t);
                lock (m_Children)
                {
                    m_Children[t] = new CachedChildren(cachedChildren);
                }
                cacheHit = false;
                return cachedChildren;
            }
        }

        public override IEnumerable<bool> IsLeaf(IEnumerable<T> eN)
        {
            bool cacheHits;
            return IsLeaf(eN, out cacheHits);
        }
        public IEnumerable<bool> IsLeaf(IEnumerable<T> eN, out bool cacheHits)
        {
            // This overload fetches and caches full child lists, unlike the single-node IsLeaf. A
            // node counts as a leaf when its first MoveNext fails.
            var temp = Children(eN, out cacheHits);
            var result = new List<bool>();
            foreach (var enumerable in temp)
            {
                var enumerator = enumerable.GetEnumerator();
                result.Add(!enumerator.MoveNext());
            }
            return result;
        }
        #endregion public interface

        /// <summary>
        /// InvalidateCache
        /// Receives and filters a change event
        /// changes in external ToolAccess     -> reflect change in cache (invalidate affected cached data, connect to event)
        /// change in cache explorer interface -> process and forward event to listening forest
        /// </summary>
        /// <param name="forest"></param>
        /// <param name="eventArgs"></param>
        /// <param name="weakThis"></param>
        private static void InvalidateCache(
            IForest<T> forest,
            ForestChangedEventArgs<T> eventArgs, 
            CacheForest<T> weakThis)
        {
            // Runs with the instance from the weak reference. Invalidation happens under
            // lockObject, but the event is raised after the lock is released, so listeners can
            // call back into this cache.
            bool callRaiseEvent = false;
            ForestChangedEventArgs<T> outEventArgs = eventArgs;
            lock (weakThis.lockObject)
            {
                // invalidate all
                if (eventArgs == null)
                {
                    callRaiseEvent = true;
                    Volatile.Write(ref weakThis.m_TopNodesInitialized, false);
                    Volatile.Write(ref weakThis.m_TopNodesSetInitialized, false);
                    weakThis.m_TopNodes = null;
                    weakThis.m_TopNodesSet = null;
                    lock (weakThis.m_Children)
                    {
                        weakThis.m_TimeStamp++;
                        weakThis.m_Children.Clear();
                    }
                }
                else
                {
                    // Check if we have to invalidate the top nodes list
                    if (eventArgs.TopNodesChanged)
                    {
                        callRaiseEvent = true;
                        Volatile.Write(ref weakThis.m_TopNodesInitialized, false);
                        Volatile.Write(ref weakThis.m_TopNodesSetInitialized, false);
                        weakThis.m_TopNodes = null;
                        weakThis.m_TopNodesSet = null;
                    }

                    // Check if we have to invalidate from any to top level
                    var triggerNodes = eventArgs.ChildrenChanged;
                    // A null ChildrenChanged function also means any node may be affected, so the
                    // whole child cache is cleared.
                    if (triggerNodes == null)
                    {
                        callRaiseEvent = true;
                        lock (weakThis.m_Children)
                        {
                            weakThis.m_TimeStamp++;
                            weakThis.m_Children.Clear();
                        }
                    }
                    // partial invalidation
                    else
                    {
                        var changedSet = new HashSet<T>(weakThis.equalityComparer);
                        lock (weakThis.m_Children)
                        {
                            // ToArray takes a snapshot of the matching keys, so removing them does
                            // not modify the collection being enumerated.
                            foreach (var cachedTopNode in weakThis.m_Children.Keys.Where(triggerNodes.Apply).ToArray())
                            {
                                callRaiseEvent = true;
                                weakThis.m_Children.Remove(cachedTopNode);
                                changedSet.Add(cachedTopNode);
                                weakThis.m_TimeStamp++;
                            }
                        }

                        var doneChanged = new SimpleForestChangedEventArgs<T>();

                        // The pre-set is copied now, because the source arguments may change after
                        // this handler returns.
                        var preSet = triggerNodes.PreSet == null ? new T[0] : triggerNodes.PreSet.ToArray();

                        // The forwarded event reports only the nodes actually evicted here.
                        // Backward lookup returns them for "removed" and null otherwise.
                        doneChanged.SetChildrenChanged(
                                new SimpleFunction<T, bool>(changedSet.Contains)
                                {
                                    PreSetFunctor = () => preSet,
                                    GetRelatedBackwardFunctor = removed => removed ? changedSet : null
                                });
                        doneChanged.SetTopNodesChanged(eventArgs.TopNodesChanged);
                        doneChanged.SetMetaDataChanged(eventArgs.MetaDataChanged);

                        outEventArgs = doneChanged;
                    }
                }
                // Once nothing is cached, the subscription is dropped. The next load reconnects
                // through EnsureEvents.
                if (weakThis.m_TopNodes == null && weakThis.m_Children.Count == 0)
                {
                    weakThis.RemoveEvents();
                }
            }
            if (callRaiseEvent)
            {
                weakThis.RaiseEvent(outEventArgs);
            }
            else
            {
                // No cache was touched. The event is forwarded only for metadata changes whose
                // affected set is unknown (null) or non-empty. eventArgs is non-null here, because
                // the null case always sets callRaiseEvent.
                var b = eventArgs.MetaDataChanged == null;
                if (!b)
                {
                    var eN = eventArgs.MetaDataChanged.GetRelatedBackward(true);
                    b = (eN == null || eN.Any());
                }
                
                if (b)
                {
                    weakThis.RaiseEvent(outEventArgs);
                }
            }
        }

        #region debug support
        /// <summary>
        /// Debug view
        /// </summary>
        public override string ToString()
        {
            var b = new StringBuilder();
            b.Append("CacheForest(");
            DebugHelper.AppendDebugInfo(this, b, true);
            b.Append(")");
            return b.ToString();
        }

        #endregion debug support
    }
}
